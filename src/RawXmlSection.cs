using System.Configuration;
using System.Xml;

namespace EvnoVel
{
    /// <summary>
    /// The config file's section type for log4net and MS_Outlook_Extension: it keeps the section's
    /// XML as it stands, which Logger and Utils read through SectionInformation.GetRawXml.
    /// </summary>
    public class RawXmlSection : ConfigurationSection
    {
        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            SectionInformation.SetRawXml(reader.ReadOuterXml());
        }
    }
}
