/*
 * Writes the single command-line argument as the value of an "Environment" appSettings entry in
 * each machine.config under the Windows Microsoft.Net folder. DirectorySearch walks that folder
 * tree and collects the matching paths. Main then loads each file as XML, creates appSettings
 * after configSections if it is absent, adds the entry if it is missing, and saves the file. The
 * first exception stops all remaining files, prints its message and waits for a key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SetProfileEnvironment
{


    class Program
    {

        static void Main(string[] args)
        {
            try
            {
                // Exactly one argument is required; zero or several arguments print the same
                // message and exit without touching any file.
                if (args.Length != 1)
                {
                    Console.WriteLine("No arguments provided: Please specify the Environment");
                    return;
                }

                


                // Because the search recurses, every machine.config anywhere beneath this folder
                // is updated in one run.
                var list = DirectorySearch(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.Net"));



                foreach (string filename in list)
                {
                    var doc = new XmlDocument();

                    doc.Load(filename);
                    
                    XmlElement root = doc.DocumentElement;
                    if (object.ReferenceEquals(root, null))
                        throw new Exception("Unable to find root element");


                    var appSettings = root.SelectSingleNode("//configuration/appSettings");
                    if (object.ReferenceEquals(appSettings, null))
                    {
                        appSettings = doc.CreateElement("appSettings");

                        var configSections = doc.SelectSingleNode("//configuration/configSections");
                        if (object.ReferenceEquals(configSections, null))
                            throw new Exception("Unable to find configSections");

                        // The new appSettings goes directly after configSections; without
                        // configSections this file is left unsaved and the loop stops.
                        configSections.ParentNode.InsertAfter(appSettings, configSections);
                    }

                    // The XPath is relative, so only direct add children whose key is exactly
                    // "Environment" match.
                    var appEnv = appSettings.SelectSingleNode("add[@key='Environment']");
                    if (object.ReferenceEquals(appEnv, null))
                    {
                        appEnv = doc.CreateElement("add");
                        XmlAttribute attributekey = doc.CreateAttribute("key");
                        attributekey.Value = "Environment";
                        appEnv.Attributes.Append(attributekey);

                        XmlAttribute attributevalue = doc.CreateAttribute("value");
                        appEnv.Attributes.Append(attributevalue);

                        appSettings.AppendChild(appEnv);
                    }
                    // A newly created entry already carries an empty value attribute, so this line
                    // serves both the new and the existing case.
                    appEnv.Attributes["value"].Value = args[0];




                    // Each file is overwritten in place, so files saved before a later failure
                    // keep their change.
                    doc.Save(filename);

                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("Note: You may need to run as Administrator");
                Console.WriteLine("Press any key to continue...");
                Console.ReadKey(true);

            }

        }

        static IEnumerable<string> DirectorySearch(string path){
            // The whole path is compared case-insensitively, so each directory contributes at most
            // one file.
            var filesReturn = Directory.GetFiles(path).Where(f => f.Equals(Path.Combine(path, "machine.config"), StringComparison.CurrentCultureIgnoreCase)).ToList();


            // Recursion over the immediate subfolders walks the whole tree, and an unreadable
            // folder throws into Main's catch.
            foreach (string subDir in Directory.GetDirectories(path))
            {
                filesReturn.AddRange(DirectorySearch(subDir));
            }

            return filesReturn;


        }
    }
}
