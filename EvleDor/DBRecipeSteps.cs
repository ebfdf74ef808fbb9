/*
 * Turns one stored recipe step into the texts the step view binds to. The raw numbers from the
 * database (tool, time, speed, temperature) count only when positive. Each Visible flag uses the
 * same tests as its formatted string, so it is false exactly when that string would have no spans.
 * The formatted strings share AddValue for their bold-label layout, and the program name comes
 * from the registered ISmartCookService.
 */
using System;
using EvleDor.Resx;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// One step of a recipe as kept in SQLite; WPRecipeStep is its server shape. Program is the
    /// program code ("SMOOTHIE", …, "CUSTOM"), Tool a Tools value. The display members are
    /// get-only, so SQLite does not store them.
    /// </summary>
    public class DBRecipeSteps
    {
        public string RecipeId { get; set; }
        public int Step { get; set; }
        public string Instructions { get; set; }
        public string Program { get; set; }
        public int Tool { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }
        public int Speed { get; set; }
        public int Temperature { get; set; }
        public int Power { get; set; }

        public string ProgramString
        {
            get
            {
                // Custom steps get the app's own text without asking the service.
                if (Program == "CUSTOM")
                    return AppResources.ProgramCustomName;
                var programs = DependencyService.Get<ISmartCookService>()?.Programs;
                // Null when the service is not registered, when it has no program list, when
                // Program is null, or when ToProgram finds nothing.
                return programs == null ? null : Program?.ToProgram(programs)?.Name;
            }
        }

        public string ToolString
        {
            get
            {
                // Tool 0 and unlisted values give empty text.
                switch (Tool)
                {
                    case (int)Tools.Butterfly: return AppResources.RecipeToolButterfly;
                    case (int)Tools.Steamer: return AppResources.RecipeToolSteamer;
                    case (int)Tools.FilterBasket: return AppResources.RecipeToolFilterBasket;
                    case (int)Tools.Spatula: return AppResources.RecipeToolSpatula;
                    case (int)Tools.Kneading: return AppResources.RecipeToolKneadingBlade;
                    case (int)Tools.MeasuringCup: return AppResources.RecipeToolMeasuringCup;
                    case 7: return AppResources.RecipeTool4Knife;
                    default: return string.Empty;
                }
            }
        }

        public FormattedString StepStringInstructions
        {
            get
            {
                var text = new FormattedString();
                text.Spans.Add(new Span { Text = $"{AppResources.RecipeStep} {Step} : ", FontAttributes = FontAttributes.Bold });
                text.Spans.Add(new Span { Text = Instructions });
                return text;
            }
        }

        /// <summary>
        /// Uses the same tests as ToolProgramString, so it is false exactly when that string would
        /// have no spans.
        /// </summary>
        public bool ToolProgramVisible => Tool > 0 || !string.IsNullOrEmpty(Program);

        public FormattedString ToolProgramString
        {
            get
            {
                var text = new FormattedString();
                if (Tool > 0)
                    AddValue(text, AppResources.RecipeTool, ToolString);
                if (!string.IsNullOrEmpty(Program))
                    AddValue(text, AppResources.RecipeProgram, ProgramString);
                return text;
            }
        }

        /// <summary>
        /// TimeSpan normalizes its parts, so 0 h 90 min counts as positive here, while TimeText
        /// still prints the raw 90 minutes.
        /// </summary>
        TimeSpan Time => new TimeSpan(Hours, Minutes, Seconds);

        /// <summary>
        /// Mirrors the three tests in TimeSpeedTempString.
        /// </summary>
        public bool TimeSpeedTempVisible => Time > TimeSpan.Zero || Speed > 0 || Temperature > 0;

        public FormattedString TimeSpeedTempString
        {
            get
            {
                var text = new FormattedString();
                if (Time > TimeSpan.Zero)
                    AddValue(text, AppResources.RecipeTime, TimeText());
                if (Speed > 0)
                    AddValue(text, AppResources.RecipeSpeed, Speed.ToString());
                if (Temperature > 0)
                    AddValue(text, AppResources.RecipeTemperature, $"{Temperature}°C");
                return text;
            }
        }

        string TimeText()
        {
            var parts = new System.Collections.Generic.List<string>();
            // A unit is singular only when its value is exactly 1, and zero parts are skipped; for
            // example, 1 h, 0 min and 30 s give the hour and seconds parts joined by a space.
            if (Hours > 0)
                parts.Add($"{Hours} {(Hours > 1 ? AppResources.TimeHours : AppResources.TimeHour)}");
            if (Minutes > 0)
                parts.Add($"{Minutes} {(Minutes > 1 ? AppResources.TimeMinutes : AppResources.TimeMinute)}");
            if (Seconds > 0)
                parts.Add($"{Seconds} {(Seconds > 1 ? AppResources.TimeSeconds : AppResources.TimeSecond)}");
            return string.Join(" ", parts);
        }

        static void AddValue(FormattedString text, string label, string value)
        {
            // Three spaces go before every pair except the first, so a tool and then a program
            // read as tool label, tool, three spaces, program label, program, with the labels in
            // bold.
            if (text.Spans.Count > 0)
                text.Spans.Add(new Span { Text = "   " });
            text.Spans.Add(new Span { Text = label + " ", FontAttributes = FontAttributes.Bold });
            text.Spans.Add(new Span { Text = value });
        }
    }
}
