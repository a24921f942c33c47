/*
 * One item of user content whose payload is stored as JSON text and read back through Content as a
 * typed object. Reads take the private backing text, or ContentAsString when that is empty.
 * ContentType then picks the target type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BRINOFEN.Base.Models.User
{
    public class UserContentModel
    {
        public int Id { get; set; }
        public Guid? ArticleId { get; set; }
        public string UserId { get; set; }
        public Guid? CpdGuid { get; set; }
        public string ContentType { get; set; }
        public string Name { get; set; }
        public DateTime UpdateDate { get; set; }
        public Guid? ContentIdentifier { get; set; }
        public bool Deleted { get; set; }
        public string ContentAsString { get; set; }
        /// <summary>
        /// Each read deserializes the text again, so every call returns a new object. If both
        /// strings are null or empty, the result is a bare object.
        /// </summary>
        public object Content {
            get
            {
                if (string.IsNullOrEmpty(content) && string.IsNullOrEmpty(ContentAsString))
                    return new object();

                // Once copied here, the backing text wins on later reads, even if ContentAsString
                // changes afterwards.
                if (string.IsNullOrEmpty(content))
                    content = ContentAsString;

                // The comparison is case-sensitive. "mcq" or a null ContentType takes the list
                // path, so the text must then hold a JSON array of StandartContent.
                if (ContentType != "MCQ")
                    return JsonConvert.DeserializeObject<IEnumerable<StandartContent>>(content);
                else
                    return JsonConvert.DeserializeObject<MCQContent>(content);
            }
            set
            {
                // Strings are stored as given (null clears the content), and anything else is
                // stored as its JSON.
                if (value == null || value.GetType() == typeof(string))
                    content = value?.ToString();
                else
                    content = JsonConvert.SerializeObject(value);
            }
        } 

        /// <summary>
        /// Holds the raw JSON text behind Content. It is private, so other code reaches it only
        /// through Content.
        /// </summary>
        private string content { get; set; }

    }
}
