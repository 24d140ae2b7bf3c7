// Stand-in for MvvmCross 5's text serializer (not served here): what the navigation serializer
// and the Json plugin offer; the Android setup registers one on Newtonsoft.Json.
using System;

namespace MvvmCross.Platform.Platform
{
    public interface IMvxTextSerializer
    {
        string SerializeObject(object toSerialise);
        T DeserializeObject<T>(string inputText);
        object DeserializeObject(Type type, string inputText);
    }
}
