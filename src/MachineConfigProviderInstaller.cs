/*
 * Registers or unregisters an ADO.NET data provider in the DbProviderFactories section of the
 * 32-bit and 64-bit machine.config files under the v2.0.50727 runtime folder. With no arguments it
 * inserts or updates the provider's add entry. With any arguments it only removes entries, and
 * only when /remove or -remove is among them. Each file is loaded, edited and saved on its own,
 * and any exception for one file is swallowed so the other file is still processed.
 */
using System;
using System.Management;
using System.Xml;

namespace MachineConfigSetup
{
    class MachineConfigProviderInstaller
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Any argument at all switches to removal mode, so an unrecognised argument alone does
            // nothing rather than installing.
            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // The third argument to Compare ignores case, so "/REMOVE" also matches;
                    // repeating the switch reruns removal, which then finds nothing to delete.
                    if ((string.Compare(args[i], "/remove", true) == 0) || (string.Compare(args[i], "-remove", true) == 0))
                    {
                        // bitness 0 selects the Framework folder and 1 selects Framework64; a
                        // missing file, for example on a machine without a Framework64 folder,
                        // throws and is skipped by the empty catch.
                        for (int bitness = 0; bitness < 2; bitness++)
                        {
                            try
                            {
                                string machineconfig = Environment.ExpandEnvironmentVariables(string.Format("%WinDir%\\Microsoft.NET\\{0}\\v2.0.50727\\CONFIG\\machine.config", bitness == 0 ? "Framework" : "Framework64"));
                                XmlDocument doc = new XmlDocument();
                                // Keeping whitespace lets Save write back the file's original
                                // layout apart from the edited nodes.
                                doc.PreserveWhitespace = true;
                                doc.Load(machineconfig);

                                XmlNode node = doc.SelectSingleNode("configuration/system.data/DbProviderFactories/add[@invariant=\"Pervasive.Data.SqlClient\"]");
                                if (node != null)
                                    node.ParentNode.RemoveChild(node);
                                // A remove element with the same invariant is deleted too, so
                                // neither kind of entry for this provider is left behind.
                                node = doc.SelectSingleNode("configuration/system.data/DbProviderFactories/remove[@invariant=\"Pervasive.Data.SqlClient\"]");
                                if (node != null)
                                    node.ParentNode.RemoveChild(node);

                                doc.Save(machineconfig);
                            }
                            catch
                            {
                            }
                        }

                    }
                }
            }
            else
            {
                // Same per-file loop as removal, but it creates or updates the entry instead.
                for (int bitness = 0; bitness < 2; bitness++)
                {
                    try
                    {
                        string machineconfig = Environment.ExpandEnvironmentVariables(string.Format("%WinDir%\\Microsoft.NET\\{0}\\v2.0.50727\\CONFIG\\machine.config", bitness == 0 ? "Framework" : "Framework64"));
                        XmlDocument doc = new XmlDocument();
                        doc.PreserveWhitespace = true;
                        doc.Load(machineconfig);

                        XmlNode node = doc.SelectSingleNode("configuration/system.data/DbProviderFactories/add[@invariant=\"Pervasive.Data.SqlClient\"]");
                        // Missing system.data and DbProviderFactories parents are created on the
                        // way down; if the configuration root itself is absent, node stays null,
                        // the attribute assignments below throw and the catch skips saving this
                        // file.
                        if (node == null)
                        {
                            XmlNode config = doc.SelectSingleNode("configuration");
                            if (config != null)
                            {
                                XmlNode systemdata = config.SelectSingleNode("system.data");
                                if (systemdata == null)
                                {
                                    systemdata = doc.CreateNode(XmlNodeType.Element, "system.data", "");
                                    config.AppendChild(systemdata);
                                }
                                XmlNode providerfactories = systemdata.SelectSingleNode("DbProviderFactories");
                                if (providerfactories == null)
                                {
                                    providerfactories = doc.CreateNode(XmlNodeType.Element, "DbProviderFactories", "");
                                    systemdata.AppendChild(providerfactories);
                                }
                                // The four attributes are created empty here so that the shared
                                // assignments below can fill them for both new and existing
                                // entries.
                                node = doc.CreateNode(XmlNodeType.Element, "add", "");
                                node.Attributes.SetNamedItem(doc.CreateAttribute("name"));
                                node.Attributes.SetNamedItem(doc.CreateAttribute("invariant"));
                                node.Attributes.SetNamedItem(doc.CreateAttribute("description"));
                                node.Attributes.SetNamedItem(doc.CreateAttribute("type"));
                                providerfactories.AppendChild(node);
                            }
                        }
                        // An existing entry is overwritten in place; if it lacks one of these
                        // attributes, GetNamedItem returns null, the assignment throws and the
                        // file is left unsaved.
                        node.Attributes.GetNamedItem("name").Value = "Pervasive PSQL Provider";
                        node.Attributes.GetNamedItem("invariant").Value = "Pervasive.Data.SqlClient";
                        node.Attributes.GetNamedItem("description").Value = "Pervasive Provider, Release 3.0";
                        node.Attributes.GetNamedItem("type").Value = "Pervasive.Data.SqlClient.PsqlFactory, Pervasive.Data.SqlClient, Version=3.2.0.0, Culture=neutral, PublicKeyToken=c84cd5c63851e072";

                        doc.Save(machineconfig);
                    }
                    catch
                    {
                    }
                }

            }
        }
    }
}
