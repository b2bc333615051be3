/*
 * Creates the config database from data/config and sets whether the console is enabled. In the
 * editor it runs config tests, then selects the UI language from Profile/settings.ini and picks a
 * random tip, all in one Tick.
 */
using SydaVio.ConfigTesting;
using SydaVio.Main.Helpers;
namespace SydaVio.Core.LoaderTasks
{
    public class TaskLoadDatabase : BaseLoaderTask
    {
        public override int Tick()
        {
            GameController.instance.database = new ConfigDatabase();
            GameController.instance.database.LoadDatabase("data/config");

            // The console is on when the global settings enable it, and always inside the Unity
            // editor.
            MegaConsole.enabled = (ConfigDatabase.instance.GetSection("globalSettings", "global").GetBool("consoleEnabled", false)) || UnityEngine.Application.isEditor;

            if(UnityEngine.Application.isEditor)
            {
                // Config tests are skipped for the world whose uuid is testing-guid.
                if(GameController.instance.worldLoadInfo.uuid != "testing-guid")
                {
                    new ConfigTestManager().Run();
                }
            }

            IniDataAcessor profileSettings = new IniDataAcessor(new IniParser.FileIniDataParser().ReadFile("Profile/settings.ini"));
            // Falls back to en when the profile has no lang key under Settings.
            TranslationsDataBase.SelectLanguage(profileSettings.GetString("Settings", "lang", "en"));


            GameController.instance.SetRandomTip();

            return 100;
        }
    }
}
