/*
 * A deployment that needs no agent round trip: activation returns the requested state, the
 * configuration check always passes, and sending the definition configuration does nothing.
 */
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Model.Impl.Simple
{
    [System.Serializable]
    public class SimpleDeployment : KomDeploymentBase
    {
        protected internal SimpleDeployment(string name, string url, string path, bool isActive) : base(name, url, path, isActive)
        {
        }

        protected internal override bool DoSetActive(bool active)
        {
            return active;
        }

        public override bool CheckConfiguration()
        {
            return true;
        }

        public virtual void SendDefinitionConfig()
        {
        }
    }
}
