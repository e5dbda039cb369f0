/*
 * Fixed values shared across DataManager. The static constructor assigns them once before first
 * use, and private setters keep them read-only outside the class.
 */
using System;
using UnityEngine;

public partial class DataManager
{
    public class Constants
    {
        public static float SaveVersion { get; private set; }

        public static float GUIAtlasScale { get; private set; }

        public static string DefaultCreationName { get; private set; }

        public static string FilterFlagEditorsChoice { get; private set; }

        public static string FilterFlagPrevEditorsChoice { get; private set;}

        public static string FilterFlagBestOf { get; private set; }

        public static string FilterFlagTutorialPublish { get; private set; }

        public static string[] PushTypes { get; private set; }

        static Constants()
        {
            SaveVersion = 0.1f;
            GUIAtlasScale = 0.01f;
            DefaultCreationName = "POPLVLNAMEUNNAMED";
            FilterFlagBestOf = "bestof";
            FilterFlagEditorsChoice = "editorsChoice";
            FilterFlagPrevEditorsChoice = "prevEditorsChoice";
            FilterFlagTutorialPublish = "tutorialPublish";

            // Eighteen codes, with empty strings at indices 2 and 9. If entries are looked up by
            // index, those empty slots hold their positions, and removing or reordering any entry
            // shifts every later index.
            PushTypes = new string[] { "P1", "P2", String.Empty, "L1", "L2", "C1", "C2", "F1", "F2", String.Empty, "E1", "E2", "E3", "E4", "C3", "C4", "F3", "F4" };
        }
    }
}
