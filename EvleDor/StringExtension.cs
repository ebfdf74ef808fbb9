/*
 * Maps an upper-case program name to the entry at a fixed position in the given program list, so
 * the list's order must match these cases.
 */
using EvleDor;
using System.Collections.Generic;

namespace EvleDor
{
    public static class StringExtension
    {
        /// <summary>
        /// Matching is exact and case-sensitive: "KNEAD" returns programs[6], the seventh entry,
        /// while "knead" falls to the default and returns null. CUSTOM also returns null, so a null
        /// result does not tell a custom program from an unknown name.
        /// </summary>
        public static Program ToProgram(this string str, List<Program> programs)
        {
            switch (str)
            {
                //Custom
                case "CUSTOM":
                    return null;
                //Smoothie
                case "SMOOTHIE":
                    return programs[0];
                //QuickSoup
                case "QUICKSOUP":
                    return programs[1];
                //ThickSoup
                case "THICKSOUP":
                    return programs[2];
                //Chop
                case "CHOP":
                    return programs[3];
                //Saute
                case "SAUTE":
                    return programs[4];
                //Stir
                case "STIR":
                    return programs[5];
                //Knead
                case "KNEAD":
                    return programs[6];
                //Steam
                case "STEAM":
                    return programs[7];
                //Stew
                case "STEW":
                    return programs[8];
                //Warm
                case "WARM":
                    return programs[9];
                //Reheat
                case "REHEAT":
                    return programs[10];
                //Boil
                case "BOIL":
                    return programs[11];
                //Yogurt
                case "YOGURT":
                    return programs[12];
                //Rice
                case "RICE":
                    return programs[13];
                //Porridge
                case "PORRIDGE":
                    return programs[14];
                //User1
                case "USER1":
                    return programs[15];
                //User2
                case "USER2":
                    return programs[16];
                //User3
                case "USER3":
                    return programs[17];
                // Clean
                case "CLEAN":
                    // CLEAN reads index 18, so the list needs at least 19 entries; a shorter list
                    // makes the indexer throw ArgumentOutOfRangeException for the higher cases.
                    return programs[18];
                default:
                    return null;
            }
        }

    }
}
