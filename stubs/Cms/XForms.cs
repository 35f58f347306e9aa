/*
 * Stand-in for the CMS's XForm post data: the posted document (fields under an instance element)
 * and the form's marketing-automation mapping, handed to providers in XFormDataEventArgs.
 */
using System;
using System.Xml;

namespace LormeVexServer.XForms
{
    public class XFormData
    {
        public XmlDocument Data { get; set; }

        /// <summary>
        /// The provider and list the form is mapped to, such as "Eloqua/Contact".
        /// </summary>
        public string MarketingAutomationData { get; set; }
    }
}

namespace LormeVexServer.XForms.Util
{
    public class XFormDataEventArgs : EventArgs
    {
        public XFormDataEventArgs(XFormData formData)
        {
            FormData = formData;
        }

        public XFormData FormData { get; }
    }
}
