/*
 * Snapshots six of an actor's animation envelopes by having each envelope write itself into its
 * own XML element. AnimationPlacementAction later reads these elements back to restore the actor.
 */
using System.Windows;
using PelbeTro.Utilities;
using System.Xml;
using PelbeTro.Photos;

namespace PelbeTro.Project.Design.Animation.UndoActions
{
    public class AnimationPlacement
    {
        public XmlElement EnvPosX { get; set; }
        public XmlElement EnvPosY { get; set; }
        public XmlElement EnvRotB { get; set; }		
        public XmlElement EnvScaX { get; set; }
        public XmlElement EnvScaY { get; set; }
        public XmlElement EnvOpacity { get; set; }

        /// <summary>
        /// Each snapshot has its own document. The elements are created from it but never appended
        /// to it; they only need an owner document to be created.
        /// </summary>
        private XmlDocument _xmlDocument = new XmlDocument();
        
        public AnimationPlacement(Actor actor)
        {
            EnvPosX = _xmlDocument.CreateElement("EnvPosX");
            actor.envPosX.WriteToXml(EnvPosX);

            EnvPosY = _xmlDocument.CreateElement("EnvPosY");
            actor.envPosY.WriteToXml(EnvPosY);

            EnvRotB = _xmlDocument.CreateElement("EnvRotB");
            actor.envRotB.WriteToXml(EnvRotB);

            EnvScaX = _xmlDocument.CreateElement("EnvScaX");
            actor.envScaX.WriteToXml(EnvScaX);

            EnvScaY = _xmlDocument.CreateElement("EnvScaY");
            actor.envScaY.WriteToXml(EnvScaY);

            EnvOpacity = _xmlDocument.CreateElement("EnvOpacity");
            actor.envOpacity.WriteToXml(EnvOpacity);
            
        }
    }
}
