/*
 * Plain data models for learning content, with no logic of their own. ExportSummary is the export
 * payload, serialized with Newtonsoft.Json under explicit key names. Form is a SQLite-mapped
 * record keyed by Id. LearningQuestionAnswer pairs a question with its answer, and McqResult holds
 * a test score and pass flag.
 */
using System.Collections.Generic;
using BRINOFEN.Base.Models.User;
using Newtonsoft.Json;
using SQLite;

namespace BRINOFEN.Base.Models.Content.Learning
{
    public class ExportSummary
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "UserContent")]
        public List<UserContent> UserContent { get; set; }
        [JsonProperty(PropertyName = "UserInfo")]
        public UserInformation UserInfo { get; set; }
        [JsonProperty(PropertyName = "AppVersion")]
        public int AppVersion { get; set; }
        [JsonProperty(PropertyName = "AppId")]
        public string AppId { get; set; }
        /// <summary>
        /// SendToSelfOnly and ExportContentType have no JsonProperty attribute, so Newtonsoft.Json
        /// writes them under their own property names.
        /// </summary>
        public bool SendToSelfOnly { get; set; }
        public int ExportContentType { get; set; }
    }

    /// <summary>
    /// Maps to the SQLite table "Form"; because Id is the primary key, it must be unique per row.
    /// </summary>
    [Table("Form")]
    public class Form : IContentNode
    {

        [PrimaryKey]
        public string Id { get; set; }
        public string FormType { get; set; }
        public string Questions { get; set; }
        public string Name { get; set; }
    }

    public class LearningQuestionAnswer : IContentNode
    {
        public string Id { get; set; }

        /// <summary>
        /// In JSON the key is "Question", not QuestionText, so renaming the attribute changes the
        /// wire format.
        /// </summary>
        [JsonProperty(PropertyName = "Question")]
        public string QuestionText { get; set; }

        public string Answer { get; set; }
    }
    public class McqResult
    {
        public int TestScore { get; set; }
        public bool TestIsPassed { get; set; }
    }
}
