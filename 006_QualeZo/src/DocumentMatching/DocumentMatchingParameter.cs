/*
 * Carries the result of matching one parameter: a chosen Snip per document group, plus two
 * collections of candidate results per group, one for exact matches and one for rounded matches.
 * It also holds the MatchParameter whose settings drive the matching. The two lookup methods read
 * a typed setting by name from that parameter, fall back to a default the caller supplies, and
 * throw when there is neither.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo.Models;

namespace QualeZo.DocumentMatching
{
    public class DocumentMatchingParameter
    {
        /// <summary>
        /// The key represents the document group the output needs to be written
        /// The value is the best found group match of all documents
        /// </summary>
        public Dictionary<DocumentGroup, Snip> ResultsByGroup { set; get; }
        
        public Dictionary<DocumentGroup, AutomationCollection> PossibleExactResultsByGroup { get; set; }

        public Dictionary<DocumentGroup, AutomationCollection> PossibleRoundedResultsByGroup { get; set; }

        /// <summary>
        /// Should only be used for debugging purposes
        /// </summary>
        public string InputValue { set; get; }
        public MatchParameter Parameter { get; set; }

        /// <summary>
        /// Only the three dictionaries are created here; Parameter stays null until assigned, and
        /// both setting lookups dereference it.
        /// </summary>
        public DocumentMatchingParameter()
        {
            ResultsByGroup = new Dictionary<DocumentGroup, Snip>();
            PossibleExactResultsByGroup = new Dictionary<DocumentGroup, AutomationCollection>();
            PossibleRoundedResultsByGroup = new Dictionary<DocumentGroup, AutomationCollection>();
        }

        /// <summary>
        /// Scans only DecimalSetting children, so a setting of another type with the same name is
        /// ignored, and the first name match wins. With no match, GetDecimalSetting("x", 5) returns
        /// 5, while GetDecimalSetting("x") throws an ArgumentException naming the parameter.
        /// </summary>
        public decimal GetDecimalSetting(string name, decimal? defaultValue = null)
        {
            bool found = false;
            // Placeholder only: value is returned just when found is true, and by then it has been
            // overwritten.
            decimal value = -1;

            foreach (DecimalSetting setting in Parameter.Settings.Children.OfType<DecimalSetting>())
            {
                if (setting.Name == name)
                {
                    value = setting.Value;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                return value;
            }
            else
            {
                if (defaultValue.HasValue)
                {
                    return defaultValue.Value;
                }
                else
                {
                    throw new ArgumentException("No setting found with name: " + name, "name");
                }
            }
        }

        /// <summary>
        /// Same lookup as GetDecimalSetting but over BooleanSetting children; a missing setting
        /// without a default throws rather than returning false.
        /// </summary>
        public bool GetBooleanSetting(string name, bool? defaultValue = null)
        {
            bool found = false;
            bool value = false;

            foreach (BooleanSetting setting in Parameter.Settings.Children.OfType<BooleanSetting>())
            {
                if (setting.Name == name)
                {
                    value = setting.Value;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                return value;
            }
            else
            {
                if (defaultValue.HasValue)
                {
                    return defaultValue.Value;
                }
                else
                {
                    throw new ArgumentException("No setting found with name: " + name, "name");
                }
            }
        }
    }

}
