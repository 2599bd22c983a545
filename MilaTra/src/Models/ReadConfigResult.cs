/*
 * Records whether the XML config and the date-settings CSV exist and are valid, along with a list
 * of messages.
 */
using System.Collections.Generic;

namespace MilaTra.Models
{
    public class ReadConfigResult
    {
        public bool GaldanexConfigXMLExists { get; set; }
        public bool DateSettingsCSVExists { get; set; }
        public bool IsGaldanexConfigFileValid { get; set; }
        public bool IsDateSettingsFileValid { get; set; }
        public List<string> ErrorWarnings { get; set; }

        public ReadConfigResult()
        {
            // The list is created empty, so messages can be added without a null check.
            ErrorWarnings = new List<string>();
        }
    }
}
