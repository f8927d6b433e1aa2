/*
 * Keeps the project's network models and reads and writes them as "Model" child elements. Every
 * model gets the same shared resources that were given to the constructor.
 */
using Brirotra.Xml;
using System.Xml;

namespace Brirotra.Natrix.Project
{
    public class ModelList : List<NetworkModel>
    {
        ISharedNetworkResources _resources;

        public ModelList(ISharedNetworkResources? resources)
        {
            _resources = resources;
        }

        public void ParseProjectXml(XmlElement element)
        {
            // A null element returns before Clear, so the existing models stay.
            if (element == null)
            {
                return;
            }

            Clear();

            foreach (XmlElement node in element.SelectNodes("Model"))
            {
                // Each model gets the shared resources so its model XML and sampler can fall back
                // to them.
                var model = new NetworkModel(_resources);
                model.ParseProjectXml(node);
                Add(model);
            }
        }

        public void UpdateProjectXml(XmlElement element)
        {
            // Empties the element first, so with no models it ends up with no children.
            element.RemoveAll();

            if (this.Any())
            {
                foreach (NetworkModel model in this)
                {
                    XmlElement modelElement = element.AddElement("Model");
                    model.WriteProjectXml(modelElement);
                }
            }
        }

    }
}
