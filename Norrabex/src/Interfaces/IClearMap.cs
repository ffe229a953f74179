/*
 * Declares two map operations: clearing the map, and adding a list of custom pins to it.
 */
using System.Collections.Generic;
using Norrabex.UserControls;

namespace Norrabex.Interfaces
{
    public interface IClearMap
    {
        void ClearMap();
        void AddPins(List<CustomPin> pins);
    }
}
