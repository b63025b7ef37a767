using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Services
{
    /// <summary>
    /// This service defines default stamp info (text, color and status) and holds collection of custom created stamps.
    /// </summary>
    public class TickmarkStampService : ITickmarkStampService
    {
        /// <summary>
        /// The recently used list keeps at most two custom stamps, newest first.
        /// </summary>
        private const int MAX_COUNT_RECENTLY_USED_CUSTOM_TICKMARK = 2;

        private readonly ILogger logger;
        private readonly IResourceService resourceService;
        private readonly LinkedList<TickmarkStampInfo> recentlyUsedCustomTickmarks = new LinkedList<TickmarkStampInfo>();
        private readonly List<TickmarkStampInfo> customTickmarks = new List<TickmarkStampInfo>();

        private readonly List<DefaultTickmarkStampCsv> defaultStamps = new List<DefaultTickmarkStampCsv>();
        /// <summary>
        /// Holds at most one stamp per (type, status); the first entry added for a key wins.
        /// </summary>
        private readonly Dictionary<(ReviewType, ReviewStatus), TickmarkStampInfo> tickmarkInfo = new Dictionary<(ReviewType, ReviewStatus), TickmarkStampInfo>();

        public TickmarkStampService(IResourceService _resourceService, ILogger _logger)
        {
            try
            {
                this.resourceService = _resourceService;
                this.logger = _logger;

                List<CustomTickmarkStampCsv> customStamps = new List<CustomTickmarkStampCsv>();
                if (this.resourceService != null)
                {
                    // Without a resource service the default and custom lists stay empty and only
                    // the built-in defaults from CreateStampDefaults are used.
                    this.defaultStamps = this.resourceService.GetDefaultTickmarkStamps();
                    customStamps = this.resourceService.GetCustomTickmarkStamps();
                }

                this.InitStampInfo(this.defaultStamps, customStamps);
            }
            catch (Exception ex)
            {
                this.logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during instantiation of ${nameof(TickmarkStampService)}", ex));
                // After a failure the built-in defaults are still filled in, so colour and text
                // lookups keep working.
                this.CreateStampDefaults();
            }
        }

        /// <summary> Get stamp details from tickmark info </summary>
        /// <param name="type"></param>
        /// <param name="status"></param>
        /// <param name="orientation"></param>
        /// <returns>TickmarkStampInfo with text, color and status</returns>
        public TickmarkStampInfo GetStampByReviewParams(ReviewType type, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None)
        {
            string text = this.GetStampTextForFlyout(type, status, orientation);
            Color color = this.GetStampColor(type, status);
            return new TickmarkStampInfo { Text = text, Color = color, Status = status };
        }

        /// <summary> Get stamp details from tickmark </summary>
        /// <param name="tickmark"></param>
        /// <returns>TickmarkStampInfo with text, color and status</returns>
        public TickmarkStampInfo GetStampForTickmark(ITickmark tickmark)
        {
            if (tickmark == null)
            {
                return null;
            }

            string name = null;
            if (!this.IsDefaultTickmark(tickmark))
            {
                // A custom stamp is matched by status and exact, case-sensitive text; with no
                // match the name stays null.
                name = customTickmarks.FirstOrDefault(ct => ct.Status == tickmark.Status && ct.Text == tickmark.CustomText)?.Name;
            }

            string text = this.GetStampTextForViewer(tickmark);
            Color color = this.GetStampColor(tickmark.Type, tickmark.Status);
            return new TickmarkStampInfo { Name = name, Text = text, Color = color, Status = tickmark.Status };
        }

        /// <summary> Get custom TickmarkStampInfo by option IC/PY/MA </summary>
        /// <param name="type"></param>
        /// <returns> List of TickmarkStampInfo with matched option </returns>
        public List<TickmarkStampInfo> GetCustomStampsByType(ReviewType type)
        {
            // The list holds copies of the stamps, so the colour set here does not change the
            // stored custom stamps.
            var customStamps = this.customTickmarks.Select(s => new TickmarkStampInfo { Name = s.Name, Text = s.Text, Color = s.Color, Status = s.Status }).ToList();
            foreach (var stamp in customStamps)
            {
                stamp.Color = this.GetStampColor(type, stamp.Status);
            }
            return customStamps;
        }

        /// <summary>
        /// Get custom stamp detail by text and color
        /// </summary>
        /// <param name="tickmark"></param>
        /// <returns>TickmarkStampInfo by matching both text and color</returns>
        public TickmarkStampInfo GetCustomStampByTextAndColor(ITickmark tickmark)
        {
            // Text is compared ignoring case, while colour must be equal to the colour of the
            // tickmark's type and status.
            return this.customTickmarks.FirstOrDefault(s => string.Equals(s.Text, tickmark.CustomText, StringComparison.OrdinalIgnoreCase) && s.Color == GetStampColor(tickmark.Type, tickmark.Status));
        }

        /// <summary> Check if the tickmark is pre-defined tickmark</summary>
        /// <param name="tickmark"></param>
        /// <returns>true, if tickmark is pre-defined</returns>
        public bool IsDefaultTickmark(ITickmark tickmark)
        {
            // Any non-empty custom text makes a tickmark custom, whatever its type.
            if (!string.IsNullOrEmpty(tickmark.CustomText))
            {
                return false;
            }
            return true;
        }

        /// <summary> Check if TickmarkStampInfo is part of custom tickmarks </summary>
        /// <param name="stamp"></param>
        /// <returns> true, if stamp is found in custom tickmarks list </returns>
        public bool IsCustomTickmark(TickmarkStampInfo stamp)
        {
            var result = false;
            if (stamp != null)
            {
                result = this.customTickmarks.Any(s => s.Name == stamp.Name
                                                    && s.Text == stamp.Text
                                                    && s.Color == stamp.Color
                                                    && s.Status == stamp.Status);
            }
            return result;
        }

        /// <summary> Save new custom stamp info to collection and the CSV file </summary>
        /// <param name="stamp"></param>
        public void SaveNewCustomStamp(TickmarkStampInfo stamp)
        {
            // A stamp already stored with the same name, text and status is ignored, so saving
            // twice writes the CSV once.
            if (this.customTickmarks.Any(ct => ct.Name == stamp.Name && ct.Text == stamp.Text && ct.Status == stamp.Status))
            {
                return;
            }

            var customCsv = new CustomTickmarkStampCsv
            {
                Name = stamp.Name,
                Text = stamp.Text,
                Status = stamp.Status == ReviewStatus.Accepted ? Properties.Resources.ReviewStatus_Correct : Properties.Resources.ReviewStatus_Incorrect
            };

            // The CSV is written before the in-memory list, so if saving throws the list stays
            // unchanged.
            this.resourceService.SaveCustomTickmarkStamp(customCsv);
            this.customTickmarks.Add(stamp);
        }

        /// <summary>
        /// Delete existing custom stamp info to collection and from CSV file
        /// </summary>
        /// <param name="stamp"></param>
        public void DeleteCustomStamp(TickmarkStampInfo stamp)
        {
            if (!this.customTickmarks.Any(ct => ct.Name == stamp.Name && ct.Text == stamp.Text && ct.Status == stamp.Status))
            {
                return;
            }

            var customStampCsv = new CustomTickmarkStampCsv
            {
                Name = stamp.Name,
                Text = stamp.Text,
                Status = stamp.Status == ReviewStatus.Accepted ? Properties.Resources.ReviewStatus_Correct : Properties.Resources.ReviewStatus_Incorrect
            };

            this.resourceService.DeleteCustomTickmarkStamp(customStampCsv);
            this.customTickmarks.RemoveAll(ct => ct.Name == stamp.Name && ct.Text == stamp.Text && ct.Status == stamp.Status);

            // The recent list holds copies from GetCustomStampsByType, so the stamp is found by
            // name, text and status.
            var recentStamp = this.recentlyUsedCustomTickmarks.FirstOrDefault(ct => ct.Name == stamp.Name && ct.Text == stamp.Text && ct.Status == stamp.Status);
            if (recentStamp != null)
            {
                this.recentlyUsedCustomTickmarks.Remove(recentStamp);
            }
        }

        /// <summary> Check whether the stamp info already exists in pre-defined or custom tickmarks </summary>
        /// <param name="status"></param>
        /// <param name="characters"></param>
        /// <returns>true, if stamp is exists in collection</returns>
        public bool CustomStampExists(ReviewStatus status, string characters)
        {
            // Custom stamps are compared case-sensitively, default stamps ignoring case, so "ok"
            // clashes with a default "OK" but not with a custom one.
            return this.customTickmarks.Any(t => t.Text == characters && t.Status == status)
            || this.tickmarkInfo.Values.Any(t => t.Status == status && t.Text.ToLower() == characters.ToLower());
        }

        /// <summary> Get the default stamp of IC/PY/MA </summary>
        /// <param name="reviewType"></param>
        /// <param name="status"></param>
        /// <param name="text"></param>
        /// <returns> TickmarkStampInfo of matching review type, status and text </returns>
        public TickmarkStampInfo GetDefaultStamp(ReviewType reviewType, ReviewStatus status, string text)
        {
            // Only type and status are used; the text argument does not affect the result.
            return this.tickmarkInfo.TryGetValue((reviewType, status), out var info) ? info : null;
        }

        private void InitStampInfo(List<DefaultTickmarkStampCsv> defaultStamps, List<CustomTickmarkStampCsv> customStamps)
        {
            foreach (var stamp in defaultStamps)
            {
                // Type and status names are matched ignoring case; any unknown value maps to
                // Unknown or None instead of failing.
                string optionLower = stamp.Type.ToLower();
                ReviewStatus status;
                switch (stamp.Status.ToLower())
                {
                    case "correct":
                        status = ReviewStatus.Accepted;
                        break;
                    case "incorrect":
                        status = ReviewStatus.Declined;
                        break;
                    default:
                        status = ReviewStatus.None;
                        break;
                }

                ReviewType type;
                switch (optionLower)
                {
                    case "ma":
                        type = ReviewType.MathematicalAccuracy;
                        break;
                    case "ic":
                        type = ReviewType.InternalConsistency;
                        break;
                    case "py":
                        type = ReviewType.PreviousYearConsistency;
                        break;
                    default:
                        type = ReviewType.None;
                        break;
                }

                // When the CSV holds duplicates for one type and status, only the first row is
                // kept.
                if (!this.tickmarkInfo.ContainsKey((type, status)))
                {
                    Color parsedColor = default;
                    try
                    {
                        // A colour that cannot be parsed leaves the default (empty) colour instead
                        // of stopping the load.
                        parsedColor = ColorTranslator.FromHtml(stamp.Color);
                    }
                    catch
                    {
                    }

                    this.tickmarkInfo.Add((type, status), new TickmarkStampInfo
                    {
                        Color = parsedColor,
                        Name = optionLower,
                        Status = status,
                        Text = stamp.Text
                    });
                }
            }

            // Built-in defaults run after the CSV so they only fill keys the CSV did not supply.
            this.CreateStampDefaults();
            // Custom stamps come last because their colour is looked up from the Math Check
            // entries set just above.
            this.InitCustomStampInfo(customStamps);
        }

        /// <summary> Create default stamps for Math Tool and Index Cell Tool </summary>
        private void CreateStampDefaults()
        {
            // The same three status colours are used for the Math Check, Tickmark and Cell types.
            var defaultIndexCellTickmarks = new List<(ReviewStatus, Color)>
            {
                (ReviewStatus.Accepted, Color.FromArgb(0, 0, 255)), // Blue
                (ReviewStatus.Declined, Color.FromArgb(255, 0, 0)), // Red
                (ReviewStatus.Reply, Color.FromArgb(93, 111, 126)), // Gray
            };

            foreach (var defaultTickmark in defaultIndexCellTickmarks)
            {
                if (!this.tickmarkInfo.ContainsKey((ReviewType.MathematicalAccuracy, defaultTickmark.Item1)))
                {
                    var info = new TickmarkStampInfo
                    {
                        Color = defaultTickmark.Item2,
                        Status = defaultTickmark.Item1,
                        Text = string.Empty
                    };

                    this.tickmarkInfo.Add((ReviewType.MathematicalAccuracy, defaultTickmark.Item1), info);
                }

                if (!this.tickmarkInfo.ContainsKey((ReviewType.InternalConsistency, defaultTickmark.Item1)))
                {
                    var info = new TickmarkStampInfo
                    {
                        Color = defaultTickmark.Item2,
                        Status = defaultTickmark.Item1,
                        Text = Properties.Resources.IC_Text.ToUpper()
                    };

                    this.tickmarkInfo.Add((ReviewType.InternalConsistency, defaultTickmark.Item1), info);
                }

                if (!this.tickmarkInfo.ContainsKey((ReviewType.PreviousYearConsistency, defaultTickmark.Item1)))
                {
                    var info = new TickmarkStampInfo
                    {
                        Color = defaultTickmark.Item2,
                        Status = defaultTickmark.Item1,
                        Text = Properties.Resources.PY_Text.ToUpper()
                    };

                    this.tickmarkInfo.Add((ReviewType.PreviousYearConsistency, defaultTickmark.Item1), info);
                }
            }

            if (!this.tickmarkInfo.ContainsKey((ReviewType.Comment, ReviewStatus.Reply)))
            {
                var info = new TickmarkStampInfo
                {
                    Color = Color.FromArgb(93, 111, 126), // Reply color - Gray
                    Status = ReviewStatus.Reply,
                    Text = string.Empty
                };

                this.tickmarkInfo.Add((ReviewType.Comment, ReviewStatus.Reply), info);
            }
        }

        private void InitCustomStampInfo(List<CustomTickmarkStampCsv> customStamps)
        {
            foreach (var stamp in customStamps)
            {
                // Any status other than the Correct resource text, compared ignoring case, becomes
                // Incorrect.
                var status = stamp.Status.ToLower() == Properties.Resources.ReviewStatus_Correct.ToLower() ? ReviewStatus.Accepted : ReviewStatus.Declined;
                this.customTickmarks.Add(new TickmarkStampInfo
                {
                    Name = stamp.Name,
                    Text = stamp.Text,
                    Status = status,
                    Color = this.GetStampColor(ReviewType.MathematicalAccuracy, status)
                });
            }
        }

        /// <summary> Get default stamp color for Index Cell Tool or Math Tool </summary>
        /// <param name="type"></param>
        /// <param name="status"></param>
        /// <returns>Color of stamp for both default and custom stamps</returns>
        private Color GetStampColor(ReviewType type, ReviewStatus status)
        {
            // A type and status with no entry gives the default (empty) colour.
            if (this.tickmarkInfo.TryGetValue((type, status), out var info))
            {
                return info.Color;
            }

            return default;
        }

        /// <summary> Get default or custom stamp text for Flyout </summary>
        /// <param name="type"></param>
        /// <param name="status"></param>
        /// <param name="orientation"></param>
        /// <returns>Text of stamp for both default and custom stamps</returns>
        private string GetStampTextForFlyout(ReviewType type, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None)
        {
            string text = null;

            if (status == ReviewStatus.Reply || status == ReviewStatus.None)
            {
                return null;
            }

            if (this.tickmarkInfo.TryGetValue((type, status), out var info) && !string.IsNullOrEmpty(info.Text))
            {
                return info.Text;
            }

            // Reached only when the Math Check entry has no text, which the built-in defaults set
            // up, so the rotated mark is used.
            if (type == ReviewType.MathematicalAccuracy && status != ReviewStatus.None && status != ReviewStatus.Reply)
            {
                return this.RotatedText(orientation);
            }

            return text;
        }

        /// <summary> Get default or custom stamp text for Viewer </summary>
        /// <param name="tickmark"></param>
        /// <returns>Filled stamp text for both default and custom stamps</returns>
        private string GetStampTextForViewer(ITickmark tickmark)
        {
            if (tickmark == null)
            {
                return null;
            }

            // Reply Thread
            if (tickmark is ReviewContextItem reviewContextItem)
            {
                var reviewItem = reviewContextItem.Parent?.Parent as ReviewItem;
                return this.GetStampTextForViewer(reviewItem);
            }

            if (tickmark.Status == ReviewStatus.None)
            {
                return null;
            }

            if (tickmark.Status == ReviewStatus.Reply)
            {
                return "💬";
            }

            if (!string.IsNullOrEmpty(tickmark.CustomText))
            {
                // Custom text for index cell tool (tickmark)
                if (tickmark.Type == ReviewType.InternalConsistency)
                {
                    // The index is appended only when the text does not already end with it, e.g.
                    // "AB" with index 3 becomes "AB3" but "AB3" stays "AB3".
                    if (!tickmark.CustomText.EndsWith(tickmark.Index.ToString()))
                    {
                        return tickmark.CustomText + tickmark.Index.ToString();
                    }
                }
                return tickmark.CustomText;
            }

            // Default text for each option
            if (this.tickmarkInfo.TryGetValue((tickmark.Type, tickmark.Status), out var info) && !string.IsNullOrEmpty(info.Text))
            {
                if (tickmark.Type != ReviewType.InternalConsistency)
                {
                    return info.Text;
                }
                else
                {
                    // Tickmark default text is numbered too, e.g. text "IC" with index 2 gives
                    // "IC2".
                    return info.Text + tickmark.Index.ToString();
                }
            }

            // MA has default "✓", "✕" and no text
            // Fill the right orientation for MA default
            if (tickmark.Type == ReviewType.MathematicalAccuracy)
            {
                // This cast assumes the tickmark is a SingleTickmark whenever a Math Check has no
                // text.
                return this.RotatedText((tickmark as SingleTickmark).Orientation);
            }

            return null;
        }

        /// <summary> Get the text for rotated mark for Math Tool </summary>
        /// <param name="orientation"></param>
        /// <returns>Rotated text of "✓" or "✕"</returns>
        private string RotatedText(ReviewOrientation orientation)
        {
            string text = null;

            // An orientation outside the four directions gives null.
            switch (orientation)
            {
                case ReviewOrientation.Up:
                    text = Properties.Resources.MA_OrientationUp;
                    break;
                case ReviewOrientation.Right:
                    text = Properties.Resources.MA_OrientationRight;
                    break;
                case ReviewOrientation.Down:
                    text = Properties.Resources.MA_OrientationDown;
                    break;
                case ReviewOrientation.Left:
                    text = Properties.Resources.MA_OrientationLeft;
                    break;
            }

            return text;
        }

        public void AddRecentlyUsedCustomTickmark(TickmarkStampInfo stamp)
        {
            if (stamp == null)
            {
                return;
            }

            // Moving an existing stamp to the front keeps it from being listed twice; stamps are
            // copies, so it is found by name, text and status.
            var recentStamp = recentlyUsedCustomTickmarks.FirstOrDefault(ct => ct.Name == stamp.Name && ct.Text == stamp.Text && ct.Status == stamp.Status);
            if (recentStamp != null)
            {
                recentlyUsedCustomTickmarks.Remove(recentStamp);
            }

            // The oldest stamp is dropped only once the list is full, keeping the count at two.
            if (recentlyUsedCustomTickmarks.Count == MAX_COUNT_RECENTLY_USED_CUSTOM_TICKMARK)
            {
                recentlyUsedCustomTickmarks.RemoveLast();
            }

            recentlyUsedCustomTickmarks.AddFirst(stamp);
        }

        public List<TickmarkStampInfo> GetRecentlyUsedCustomTickmarks()
        {
            return recentlyUsedCustomTickmarks.ToList();
        }
    }
}
