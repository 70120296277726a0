/*
 * Wraps a single BitFieldInfoAttribute supplied at construction and exposes it through a read-only
 * property.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.RD300.BitField
{
    internal class BitFieldAttributes
    {

        public BitFieldInfoAttribute BitFieldInfoAttribute { get;  }

        

        public BitFieldAttributes(BitFieldInfoAttribute bitFieldInfoAttribute)
        {
            BitFieldInfoAttribute = bitFieldInfoAttribute;
        }
    }
}
