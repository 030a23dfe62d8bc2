/*
 * Holds one definition with its LED states flattened into one text field of comma-separated
 * "LedId-LedBlinkStateId" pairs. ConvertNetworkDefinition copies the scalar fields from a
 * NetworkDefinition and writes each LedState into that text. GetLedStates parses the text back
 * into LedState objects. GetListLedDisplayData builds display entries from that parsed list.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using PelleDex.Modules.LedCodes.Models;

namespace ZennoRa.Services.Common.Models
{
    public class Definition
    {
        public List<LedDisplayData> LedDisplayDatas = new List<LedDisplayData>();
        public int Id
        {
            get; set;
        }
        public string Title { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
        [JsonPropertyName("error_level_id")]
        public int ErrorId
        {
            get; set;
        }
        [JsonPropertyName("error_level_name")]
        public string ErrorName { get; set; }
        public string Content { get; set; } = string.Empty;
        public string Solution { get; set; } = string.Empty;
        public string Links { get; set; } = string.Empty;
        [JsonPropertyName("device_id")]
        public int DeviceId { get; set; }

        /// <summary>
        /// Format is "LedId-LedBlinkStateId," repeated, with a trailing comma, as written by
        /// ConvertNetworkDefinition and read by GetLedStates.
        /// </summary>
        public string formattedLedStates { get; set; } = string.Empty;

        public List<LedState> GetLedStates()
        {
            List<LedState> ledStates = new List<LedState>();
            // An empty string yields an empty list; a null value would throw at the Split below.
            if (this.formattedLedStates == "")
                return ledStates;
            string[] list = this.formattedLedStates.Split(',');
            for (int index = 0; index < list.Length; ++index)
            {
                LedState ledState = new LedState();
                // The trailing comma leaves an empty last element after Split, which this check
                // skips.
                if (list[index] != "")
                {
                    // An entry without a '-' throws IndexOutOfRangeException, and non-numeric
                    // parts throw FormatException; no entry is skipped on bad input.
                    ledState.LedId = int.Parse(list[index].Split('-')[0]);
                    ledState.LedBlinkStateId = int.Parse(list[index].Split('-')[1]);
                    ledStates.Add(ledState);
                }
            }
            return ledStates;
        }
        public List<LedDisplayData> GetListLedDisplayData()
        {
            List<PelleDex.Modules.LedCodes.Models.LedState> ledStates = this.GetLedStates();
            List<LedDisplayData> ledDisplayDataList = new List<LedDisplayData>();
            for (int index = 0; index < ledStates.Count; ++index)
            {
                PelleDex.Modules.LedCodes.Models.LedState ledState = ledStates[index];
                // States with blink id 1 are left out, so every added entry has IsOn true.
                if (ledState.LedBlinkStateId != 1)
                {
                    LedDisplayData ledDisplayData = new LedDisplayData();
                    ledDisplayData.IsOn = ledState.LedBlinkStateId != 1;
                    ledDisplayData.Value = ledState.LedBlinkStateId;
                    // ID is the position in the parsed list, not LedId, so skipped states leave
                    // gaps: "3-1,5-2," gives one entry with ID 1 and Value 2.
                    ledDisplayData.ID = index;
                    ledDisplayDataList.Add(ledDisplayData);
                }
            }
            return ledDisplayDataList;
        }

        public static Definition ConvertNetworkDefinition(NetworkDefinition def)
        {
            Definition definition = new Definition();
            definition.Id = def.Id;
            definition.Title = def.Title;
            definition.Subtitle = def.Subtitle;
            definition.Content = def.Content;
            definition.Solution = def.Solution;
            definition.Links = def.Links;
            definition.ErrorId = def.ErrorId;
            definition.ErrorName = def.ErrorName;
            definition.DeviceId = def.DeviceId;
            definition.formattedLedStates = "";
            // States (3,1) and (5,2) produce "3-1,5-2,"; a null LedStates list throws
            // NullReferenceException here.
            def.LedStates.ForEach((state => definition.formattedLedStates = definition.formattedLedStates + state.LedId.ToString() + "-" + state.LedBlinkStateId.ToString() + ","));
            return definition;
        }
    }
    public class LedDisplayData
    {
        public bool IsOn { get; set; }
        public int Value { get; set; }
        public int ID { get; set; }
    }
}
