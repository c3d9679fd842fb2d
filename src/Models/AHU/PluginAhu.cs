using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Models.AHU
{
    public class PluginAhu : PluginProduct
    {
        public string Name { get; set; }

        /// <summary>
        /// Id in the drawing of the unit's supply or extract pair.
        /// </summary>
        public string RelatedAhuId { get; set; }

        public PropertyCollection Properties { get; set; } = new PropertyCollection();
        public List<AhuConnection> Connections { get; set; } = new List<AhuConnection>();

        /// <summary>
        /// The unit's components.
        /// </summary>
        public List<PluginAhu> Childs { get; set; } = new List<PluginAhu>();

        public IEnumerable<AhuConnection> GetSupplyAndOutdoorConnections()
        {
            return Connections.Where(c => c.SystemType == "supply" || c.SystemType == "outdoor");
        }

        public IEnumerable<AhuConnection> GetExhaustAndExtractConnections()
        {
            return Connections.Where(c => c.SystemType == "exhaust" || c.SystemType == "extract");
        }

        /// <summary>
        /// True when this unit can update the placed unit in place: it is the same product. Otherwise
        /// it has to replace it.
        /// </summary>
        public bool Compare(PluginAhu placedAhu)
        {
            return ProductCode == placedAhu.ProductCode;
        }

        /// <summary>
        /// Takes over the placed unit's place in the drawing, so that installing this unit updates it.
        /// </summary>
        public void UpdateStaticData(PluginAhu placedAhu)
        {
            Id = placedAhu.Id;
            RelatedAhuId = placedAhu.RelatedAhuId;
            UpdateAction = UpdateActions.Update;
        }

        /// <summary>
        /// Takes over the new selection's product and properties.
        /// </summary>
        public void UpdateData(PluginAhu newAhu)
        {
            ProductCode = newAhu.ProductCode;
            Properties = newAhu.Properties;
        }

        /// <summary>
        /// Makes the components follow the new unit's: those it lacks are removed, and those only it
        /// has are inserted.
        /// </summary>
        public void AutoUpdateComponents(PluginAhu newAhu)
        {
            foreach (var child in Childs.Where(c => !newAhu.Childs.Any(n => n.ProductCode == c.ProductCode)))
            {
                child.UpdateAction = UpdateActions.Remove;
            }
            foreach (var child in newAhu.Childs.Where(n => !Childs.Any(c => c.ProductCode == n.ProductCode)).ToList())
            {
                child.UpdateAction = UpdateActions.Insert;
                Childs.Add(child);
            }
        }

        /// <summary>
        /// Each connection takes over the system of the placed unit's connection at the same place.
        /// False, with nothing copied, when the connections don't match one to one by system type.
        /// </summary>
        public bool CopyConnectionSystems(PluginAhu placedAhu)
        {
            var placed = placedAhu.Connections;
            if (placed.Count != Connections.Count || placed.Where((c, i) => c.SystemType != Connections[i].SystemType).Any())
            {
                return false;
            }
            for (int i = 0; i < Connections.Count; i++)
            {
                Connections[i].Name = placed[i].Name;
            }
            return true;
        }

        /// <summary>
        /// Sets the new unit up to replace this one in the drawing.
        /// </summary>
        public void PreReplace(PluginAhu newAhu)
        {
            newAhu.Id = Id;
            newAhu.UpdateAction = UpdateActions.Replace;
        }

        /// <summary>
        /// Links this unit to its supply or extract pair.
        /// </summary>
        public void SetRelatedAhuId(PluginAhu other)
        {
            RelatedAhuId = other.Id;
        }
    }
}
