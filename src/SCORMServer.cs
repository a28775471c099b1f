/*
 * Fiddler extension that answers requests for the configured base domain or scorm.localhost
 * locally: before each such request is sent it marks the session orange, points the SCO cache at
 * the configured content folders and hands the session to requestManager. The constructor loads
 * then saves settings, so a config file exists after first run.
 */
using Fiddler;
using Newtonsoft.Json;

[assembly: Fiddler.RequiredVersion("2.3.0.0")]

namespace selreZa.fiddler.SCORMTestSuite
{
    public class SCORMServer : IAutoTamper, IFiddlerExtension
    {
        public Config settings;
        ResponseMap responsemap = new ResponseMap();

        public SCORMServer()
        {
            
            global.LoadSettings();
            global.SaveSettings();

        }

        public void OnLoad()
        {


        }

        public void OnBeforeUnload()
        {

        }

        public void AutoTamperRequestBefore(Session oSession)
        {

            // Read again on every request, so changes made through the configuration dialog apply
            // without a restart.
            settings = global.settings;

            if ((oSession.HostnameIs(settings.baseDomain) || oSession.HostnameIs("scorm.localhost")))
            {
                oSession["ui-color"] = "orange";
                ApplicationResponseBuilder.SCOCache.ContentLocations = settings.contentMap;
                requestManager.ProcessRequest(oSession, settings);

            }

        }
        
        public void AutoTamperRequestAfter(Session oSession)
        {
            
        }

        public void AutoTamperResponseBefore(Session oSession)
        {
            
        }


        public void AutoTamperResponseAfter(Session oSession) { }
        public void OnBeforeReturningError(Session oSession) { }

    }


}
