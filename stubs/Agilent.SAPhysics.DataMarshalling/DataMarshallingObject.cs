// Stand-in for the data-marshalling library's converter of read data into the caller's format
// (outside HADS). HADS only hands it on with the read settings.
namespace Agilent.SAPhysics.DataMarshalling
{
    public class DataMarshallingObject
    {
    }
}
