/*
 * Holds static references to the game's data managers and fills each one from an XML data asset.
 * PreLoadData creates only the client analytics manager. LoadData creates the rest in a fixed
 * order, and also creates the analytics manager if PreLoadData has not run. Every file goes
 * through LoadXml, which parses the asset and passes its root element to the manager's loader, and
 * logs and returns false on a parse or loader failure.
 */
using System.Xml;

namespace ValvaVia
{
    public class FMeta
    {
        /// <summary>
        /// Unlike the other managers, this one has a public setter, so code outside the class can
        /// replace it.
        /// </summary>
        public static FGameVariables GameVariables { get; set;}
        public static FProtoQuestManager QuestManager { get; protected set; }
        public static FPlayerCharacterManager PlayerCharacterManager { get; protected set; }
        public static FWorldMapManager WorldMapManager { get; protected set; }
        public static FCraftingManager CraftingManager { get; protected set; }
        public static FControllerLayoutManager ControllerLayoutManager { get; protected set; }
        public static FFastForwardManager FastForwardManager { get; protected set; }
        public static FNotifManager NotifManager { get; protected set; }
        public static FClientAnalyticsManager ClientAnalyticsManager { get; protected set; }

        public static void PreLoadData()
        {
            FCoreUtil.Log("FMeta::PreLoadData: START.");
            ClientAnalyticsManager = new FClientAnalyticsManager();
            LoadXml("ClientActions.xml", ClientAnalyticsManager.LoadClientActions);

            FCoreUtil.Log("FMeta::PreLoadData: END.");
        }

        public static void LoadData()
        {
            FCoreUtil.Log("FMeta::LoadData: START.");
            QuestManager = new FProtoQuestManager();
            LoadXml("ProtoQuests.xml", QuestManager.LoadXml);
            PlayerCharacterManager = new FPlayerCharacterManager();
            LoadXml("PlayerCharacters.xml", PlayerCharacterManager.LoadXml);
            WorldMapManager = new FWorldMapManager();
            LoadXml("WorldMap.xml", WorldMapManager.LoadXml);
            CraftingManager = new FCraftingManager();
            LoadXml("Crafting.xml", CraftingManager.LoadXml);
            ControllerLayoutManager = new FControllerLayoutManager();
            // The configuration flag chooses between the two controller layout files, and both are
            // loaded into the same manager.
            if ( FConfigCore.ForceProController)
                LoadXml("ControllerLayoutForceProController.xml", ControllerLayoutManager.LoadXml);
            else
                LoadXml("ControllerLayout.xml", ControllerLayoutManager.LoadXml);

            FastForwardManager = new FFastForwardManager();
            LoadXml("FastForward.xml", FastForwardManager.LoadXml);
            NotifManager = new FNotifManager();
            LoadXml("Notifications.xml", NotifManager.LoadXml);
            GameVariables = new FGameVariables();
            LoadXml("GameVariables.xml", GameVariables.LoadXml);

            // Skipped when PreLoadData already built this manager, so the client actions file is
            // loaded only once.
            if (ClientAnalyticsManager == null)
            {
                ClientAnalyticsManager = new FClientAnalyticsManager();
                LoadXml("ClientActions.xml", ClientAnalyticsManager.LoadClientActions);
            }

            FCoreUtil.Log("FMeta::LoadData: END.");
        }

        /// <summary>
        /// The result only reports success. Both callers ignore it, so a manager whose file failed
        /// stays assigned even though it was not loaded, or only partly loaded.
        /// </summary>
        protected static bool LoadXml (string filename, System.Func<XmlElement,bool> loader)
        {
            byte[] dataBytes = null;
            XmlElement xml = FApp.LoadDataXmlAsset(filename, out dataBytes, false);
            if ( xml == null )
            {
                FCoreUtil.Error("Failed to parse file '{0}'.", filename);
                return false;
            }

            if ( !loader(xml) )
            {
                FCoreUtil.Error("XML Loader failed during load of file '{0}'.", filename);
                return false;
            }

            return true;
        }
    }
}
