/*
 * Declares a server class whose Start method has an empty body.
 */
using System.Windows.Forms;

using Nancy;
using Nancy.Hosting.Self;

namespace sealClient.server
{
    class NancyServer
    {
        public void Start()
        {

        }
    }
}
