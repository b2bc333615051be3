/*
 * Contract for choosing room XML nodes, which are returned as an array.
 */
using System.Xml;

namespace SydaVio.WorldGenerator.Containers
{
    public interface IXMLRoomSelector
    {
        XmlNode[] SelectRooms();
    }
}
