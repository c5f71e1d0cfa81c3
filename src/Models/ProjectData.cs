/*
 * Keeps one card list per layout mode, 0 to 3, with the last holding the mixed-size cards, and
 * saves or loads them as XML through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DoorbellLabelPrinter.Models
{
    [Serializable]
    public class ProjectData
    {
        public List<LabelCard> Mode0Cards { get; set; } = new List<LabelCard>();
        public List<LabelCard> Mode1Cards { get; set; } = new List<LabelCard>();
        public List<LabelCard> Mode2Cards { get; set; } = new List<LabelCard>();
        public List<LabelCard> Mode3MixedCards { get; set; } = new List<LabelCard>();

        /// <summary>
        /// StreamWriter replaces any file already at the path; IO and serialization errors are not
        /// caught here.
        /// </summary>
        public static void SaveToFile(string filePath, ProjectData data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ProjectData));
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, data);
            }
        }

        /// <summary>
        /// A malformed file makes Deserialize throw InvalidOperationException, which reaches the
        /// caller.
        /// </summary>
        public static ProjectData LoadFromFile(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ProjectData));
            using (StreamReader reader = new StreamReader(filePath))
            {
                return (ProjectData)serializer.Deserialize(reader);
            }
        }
    }
}
