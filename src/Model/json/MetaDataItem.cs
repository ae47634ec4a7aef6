/*
 * Empty data contract that declares no data members, so deserialization fills nothing.
 */
using System.Runtime.Serialization;

namespace twitterAPforSV.Model.json
{
    [DataContract]
    public class MetaDataItem
    {
    }

}
