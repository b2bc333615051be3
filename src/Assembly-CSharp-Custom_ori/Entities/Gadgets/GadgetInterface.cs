using SydaVio.Extensions.Components.Character;
using SydaVio.Extensions.Components.Environment;

namespace SydaVio.Entities.Gadgets
{
    internal interface IGadgetInterface
    {
        bool Apply(int index, bool ignoreRemove = false);
    }
}
