using Microsoft.ProjectOxford.SpeechRecognition;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace TelleNix
{
    /// <summary>
    /// No DataMember sets a Name, so each member name is also its JSON key. Renaming a field or
    /// property changes which key it reads.
    /// </summary>
    [DataContract]
    public class LuisResponseResult
    {
        /// <summary>
        /// An array of detected intent information.
        /// One of these will have the 'score' property set to the highest probability
        /// and is the output of the intent classification process.
        /// </summary>
        [DataMember]
        public DetectedIntent[] intents;

        /// <summary>
        /// An array of detected entities.
        /// Entities are the output of the entity detection process and can be considered
        /// parameters to the output intent.
        /// </summary>
        [DataMember]
        public DetectedEntity[] entities;

        /// <summary>
        /// Gets or sets the query which is being parsed.
        /// </summary>
        [DataMember]
        public string query { get; set; }

        /// <summary>
        /// Empty on purpose: every member is filled from the JSON response.
        /// </summary>
        public LuisResponseResult()
        {
            

        }

        /// <summary>
        /// Represents a detected intent.
        /// </summary>
        public class DetectedIntent
        {
            /// <summary>
            /// Gets or sets the name of the intent.
            /// </summary>
            [DataMember]
            public string intent { get; set; }

            /// <summary>
            /// Gets or sets the score for this intent.
            /// Higher is better, 1.0 = 100% correlated with the query.
            /// </summary>
            [DataMember]
            public double score { get; set; }
        }

        /// <summary>
        /// Represents a detected entity.
        /// </summary>
        public class DetectedEntity
        {
            /// <summary>
            /// Gets or sets the name of the entity.
            /// </summary>
            public string entity { get; set; }
        }
    }
}
