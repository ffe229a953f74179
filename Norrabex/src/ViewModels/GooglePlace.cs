/*
 * Maps the JSON reply of the Google Places autocomplete service onto classes: AutoCompleteResult
 * holds the status and the prediction list, and each prediction carries its text, ids and a
 * structured_formatting part with the main text. JsonProperty attributes tie each property to its
 * snake_case key, so renaming a property keeps the mapping.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Norrabex.ViewModels
{
    public class AutoCompletePrediction
    {
        [JsonProperty("description")]
        public String Description { get; set; }

        [JsonProperty("id")]
        public String ID { get; set; }

        [JsonProperty("place_id")]
        public String Place_ID { get; set; }

        [JsonProperty("reference")]
        public String Reference { get; set; }

        [JsonProperty("structured_formatting")]
        public StructuredFormatting Structured_Formatting { get; set; }
    }

    public class AutoCompleteResult
    {
        [JsonProperty("status")]
        public String Status { get; set; }

        /// <summary>
        /// The key "predictions" fills AutoCompletePlaces, which stays null when the key is absent.
        /// </summary>
        [JsonProperty("predictions")]
        public List<AutoCompletePrediction> AutoCompletePlaces { get; set; }
    }

    public class StructuredFormatting
    {
        [JsonProperty("main_text")]
        public String Main_Text { get; set; }
    }
}
