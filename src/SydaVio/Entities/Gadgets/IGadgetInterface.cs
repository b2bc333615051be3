
/*
 * Contract for a gadget applied by integer index, with an optional ignore-remove flag.
 */
namespace SydaVio.Entities.Gadgets
{
    internal interface IGadgetInterface
    {
        bool Apply(int index, bool ignoreRemove = false);
    }
}
