/*
 * A point snip that holds one AI answer and what it refers to. It stores the run id, the question
 * and document indexes, the insight id, the question, answer, reference text and explanation, and
 * the state and mode. Type is always SnipType.Answer. The public constructor passes the same x and
 * y twice, so the rectangle has no size. As a RangedSnipDao it also has a name, and
 * LegacyIxdeLiaDao can map it into a legacy document.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public class AnswerSnipDao : RangedSnipDao
    {
        protected AnswerSnipDao()
        {
            // used for serialization
        }

        /// <summary>
        /// Example: x1 = 10 and y1 = 20 give X1 = X2 = 10 and Y1 = Y2 = 20. No value is
        /// range-checked, and strings may be null.
        /// </summary>
        public AnswerSnipDao(Guid id, Guid documentId, string name, int pageNumber, float x1, float y1, string docuMineRunId, int docuMineRunQuestionIndex, int docuMineRunDocumentIndex, string aiInsightId, string aiQuestion, string aiAnswer, string aiReferenceText, string aiExplanation, AISnipState aiSnipState, DocuMineRunMode aiMode) : base(id, documentId, SnipType.Answer, name, pageNumber, x1, x1, y1, y1)
        {
            DocuMineRunId = docuMineRunId;
            DocuMineRunQuestionIndex = docuMineRunQuestionIndex;
            DocuMineRunDocumentIndex = docuMineRunDocumentIndex;
            AiInsightId = aiInsightId;
            AiQuestion = aiQuestion;
            AiAnswer = aiAnswer;
            AiReferenceText = aiReferenceText;
            AiExplanation = aiExplanation;
            AiSnipState = aiSnipState;
            AiMode = aiMode;
        }

        [JsonProperty(PropertyName = "docuMineRunId")]
        public string DocuMineRunId { get; set; }

        /// <summary>
        /// These indexes are stored as given, with no bounds check against the run.
        /// </summary>
        [JsonProperty(PropertyName = "docuMineRunQuestionIndex")]
        public int DocuMineRunQuestionIndex { get; set; }

        [JsonProperty(PropertyName = "docuMineRunDocumentIndex")]
        public int DocuMineRunDocumentIndex { get; set; }

        [JsonProperty(PropertyName = "aiInsightId")]
        public string AiInsightId { get; set; }

        [JsonProperty(PropertyName = "aiQuestion")]
        public string AiQuestion { get; set; }

        [JsonProperty(PropertyName = "aiAnswer")]
        public string AiAnswer { get; set; }

        [JsonProperty(PropertyName = "aiReferenceText")]
        public string AiReferenceText { get; set; }

        [JsonProperty(PropertyName = "aiExplanation")]
        public string AiExplanation { get; set; }

        /// <summary>
        /// The state and mode are kept as enums, next to the text fields they describe.
        /// </summary>
        [JsonProperty(PropertyName = "aiSnipState")]
        public AISnipState AiSnipState { get; set; }

        [JsonProperty(PropertyName = "aiMode")]
        public DocuMineRunMode AiMode { get; set; }
    }
}
