using System.Collections.Generic;
using API;

namespace Markers
{
    public partial class MarkerWheelBase
    {
        /// <summary>
        /// Puts every given type on the main wheel, in order, and returns the visible sub types of
        /// those that have some, by parent code; each of these parents opens a sub wheel.
        /// </summary>
        private Dictionary<string, List<SysalinPinType>> FindSubpins(List<SysalinPinType> pinTypes)
        {
            var subPins = new Dictionary<string, List<SysalinPinType>>();
            foreach (var pinType in pinTypes)
            {
                _pinTypes.Add(pinType);
                var children = pinType.pins?.FindAll(p => !p.hide && !string.IsNullOrWhiteSpace(p.code));
                if (children is { Count: > 0 })
                {
                    subPins[pinType.code] = children;
                }
            }
            return subPins;
        }
    }
}
