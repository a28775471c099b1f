/*
 * Carries the session, the placeholder argument and the Config into each placeholder method.
 */
namespace selreZa.fiddler.SCORMTestSuite
{
    public class ApplicationResponseBuilderParams
    {
        public Fiddler.Session session;
        public string param;
        public Config cfg;
    }
}
