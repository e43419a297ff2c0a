/*
 * Checks XmlDomHelper, which turns matched XML elements into DomNode objects and writes DomNode
 * lists back out. It also checks the settings load, which merges values saved in the current
 * user's registry over the shipped defaults. In the expected shape, an element's XML attributes
 * and leaf child elements become string attributes, its name sits under 'nodename', and child
 * elements that have their own children become nested DomNodes. The settings case saves, removes
 * one registry value, then reloads, so both the saved values and the fallback show.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace EvnoVel.Tests
{
    /// <summary>The XML read and written for the service, and the settings load.</summary>
    public class XmlAndSettingsTests
    {
        [Fact]
        public void ReadNodesMakesLeavesValuesAndDeeperElementsChildren()
        {
            // The first contact mixes an XML attribute, an escaped ampersand, an empty leaf and
            // two elements with children; the second has a single leaf, so the query must return
            // both in document order.
            var helper = new XmlDomHelper("<AIFODATA><contact id=\"7\"><norroroid>101</norroroid><company>Brown &amp; Sons</company><title/>"
                + "<phones><work>1</work><mobile>2</mobile></phones><address><city>Leeds</city></address></contact><contact><norroroid>102</norroroid></contact></AIFODATA>");

            List<DomNode> contacts = helper.ReadNodes<DomNode>("//contact");
            DomNode first = contacts[0];
            // Only phones and address come back as children, since title and the other leaves
            // become attributes.
            System.Collections.IEnumerator children = first.GetChildren();
            Assert.True(children.MoveNext());
            var phones = (DomNode)children.Current;
            Assert.True(children.MoveNext());
            var address = (DomNode)children.Current;
            Assert.False(children.MoveNext());

            Assert.Equal(new[] { "101", "102" }, contacts.Select(c => c.GetAttribute("norroroid")));
            Assert.Equal("contact", first.GetAttribute("nodename"));
            Assert.Equal("7", first.GetAttribute("id"));
            Assert.Equal("Brown & Sons", first.GetAttribute("company"));
            // An empty element reads as an empty string, not null.
            Assert.Equal("", first.GetAttribute("title"));
            Assert.Equal("phones:1:2", phones.GetAttribute("nodename") + ":" + phones.GetAttribute("work") + ":" + phones.GetAttribute("mobile"));
            Assert.Equal("address:Leeds", address.GetAttribute("nodename") + ":" + address.GetAttribute("city"));
            // A nested element is reachable only through GetChildren, so asking for it as an
            // attribute gives null.
            Assert.Null(first.GetAttribute("phones"));
            // A path that matches nothing still yields a node, whose nodename is null.
            Assert.Null(helper.ReadNode<DomNode>("/none").GetAttribute("nodename"));
        }

        [Fact]
        public void ToXmlWritesWhatReadNodesReadsBack()
        {
            // The values cover a comma, an ampersand and angle brackets that need escaping, a
            // control character that does not survive, and an empty value.
            var contact = new DomNode();
            contact.SetAttribute("nodename", "contact");
            contact.SetAttribute("entryid", "E1");
            contact.SetAttribute("company", "Brown, Sons & Co <UK>");
            contact.SetAttribute("title", "Buyer\u0001");
            contact.SetAttribute("mobile", "");

            // The same node listed twice must still produce two elements under the given root
            // name.
            string xml = new XmlDomHelper().toXml(new List<DomNode> { contact, contact }, "contacts");
            List<DomNode> back = new XmlDomHelper(xml).ReadNodes<DomNode>("/contacts/contact");

            Assert.Equal(2, back.Count);
            Assert.Equal("E1", back[0].GetAttribute("entryid"));
            Assert.Equal("Brown, Sons & Co <UK>", back[0].GetAttribute("company"));
            // The trailing control character is expected to be gone after writing and reading
            // back.
            Assert.Equal("Buyer", back[0].GetAttribute("title"));
            Assert.Equal("", back[0].GetAttribute("mobile"));
        }

        /// <summary>
        /// QueryTimeOut is in seconds and TimeOutInterval in milliseconds, bounded as the data
        /// shows: 120 gives 120000, 1000 is capped at 300000 and 5 is raised to 10000.
        /// </summary>
        [Theory]
        [InlineData("120", 120000d)]
        [InlineData("1000", 300000d)]
        [InlineData("5", 10000d)]
        public void SavedSettingsOverlayTheShippedConfig(string timeout, double timeoutInterval)
        {
            // With no saved settings, CheckForRegistry leaves IsRegistry false and the shipped
            // defaults show through, including a 30000 ms timeout.
            AddIn.ResetMachine();
            AIFOManager.CheckForRegistry();
            Assert.False(AIFOManager.IsRegistry);
            Assert.Equal("https://", AIFOManager.GetAttribute(ConfigKey.UseSSL));
            Assert.Equal("", AIFOManager.GetAttribute(UserKey.Username));
            Assert.Equal(30000, AIFOManager.TimeOutInterval);

            AIFOManager.SetAttribute(UserKey.Username, "tester@norroro.example");
            AIFOManager.SetAttribute(ConfigKey.QueryTimeOut, timeout);
            AIFOManager.SetAttribute(ConfigKey.LogLevel, "1");
            // Writes the settings under the current user's registry key that is opened just below.
            AIFOManager.SaveRegister(true, true);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Norroro\MS Outlook Extension\ConfigInfo", true))
            {
                // Removing one saved value shows that a key missing from the registry falls back
                // to the shipped '0' rather than the '1' set above.
                key.DeleteValue("LogLevel");
            }
            // Reloading now finds saved settings, so IsRegistry turns true and the saved username
            // and timeout come back.
            AIFOManager.CheckForRegistry();

            Assert.True(AIFOManager.IsRegistry);
            Assert.Equal("tester@norroro.example", AIFOManager.GetAttribute(UserKey.Username));
            Assert.Equal(timeout, AIFOManager.GetAttribute(ConfigKey.QueryTimeOut));
            Assert.Equal(timeoutInterval, AIFOManager.TimeOutInterval);
            Assert.Equal("0", AIFOManager.GetAttribute(ConfigKey.LogLevel));
        }
    }
}
