/*
 * Defines a multiple-choice test stored by sqlite-net in table MCQTest, and a question type mapped
 * by Json.NET. Questions is kept as a single string column. TestQuestion reads the JSON names
 * QuestionText and Answer into Text and CorrectAnswer.
 */
using BRINOFEN.Base.Infrastructure;
using Newtonsoft.Json;
using PCLStorage;
using SQLite;

namespace BRINOFEN.Base.Models.Content.Learning
{
    [Table("MCQTest")]
    public class McqTest : IContentNode
    {
        public string Id { get; set; }
        public string ArticleId { get; set; }
        public string UserId { get; set; }
        public string Questions { get; set; }
        public string DateAvailable { get; set; }
        public int ScoreNeeded { get; set; }
        public bool IsPassed { get; set; }
        public int CountTaken { get; set; }
    }

    public class TestQuestion
    {
        public string Id { get; set; }
        public string MCQId { get; set; }
        [JsonProperty(PropertyName = "QuestionText")]
        public string Text { get; set; }
        [JsonProperty(PropertyName = "Answer")]
        public bool CorrectAnswer { get; set; }
        public bool UserAnswer { get; set; }
        /// <summary>
        /// Distinguishes an unanswered question from an answer of false, since UserAnswer defaults
        /// to false.
        /// </summary>
        public bool UserHasAnswered { get; set; }
    }
}
