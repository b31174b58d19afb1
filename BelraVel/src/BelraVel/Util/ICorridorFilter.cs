/*
 * Holds the settings of a corridor search: a list of cost components, a default unit cost, the
 * number of alternatives and how far they differ, and the grid resolution. The whole set can be
 * saved to and loaded from an XML string.
 */
using System;
using System.Runtime.InteropServices;
using BelraVel.Cost;

namespace BelraVel.Util
{
    [Guid("90ED8B06-1986-4a3f-B9FD-58093434B503")]
    public interface ICorridorFilter
    {                
        void AddComponent(ICostComponent component);        
        void RemoveComponent(ICostComponent component);        
        ICostComponent GetComponent(int index);        
        int ComponentCount { get; }        
        void ClearComponents();        
        bool FavorSpecials { get; set; }    
        double DefaultUnitCost { get; set;}     
        uint AlternativeCount { get; set; }
        Resolution Resolution { get; set; }
        double UniquenessOfAlternatives { get; set; }
        int ResolutionX { get; set; }
        int ResolutionY { get; set; }
        void LoadFromXML(string xml);
        string SaveToXML();
    }
    
}
