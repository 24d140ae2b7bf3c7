// Stand-in for MvvmCross 5's text serializer (not served here): what the navigation serializer
// and the saved-state converter use; the Android setup registers one on Newtonsoft.Json.
namespace MvvmCross.Platform.Platform
{
    public interface IMvxTextSerializer
    {
        string SerializeObject(object toSerialise);
        T DeserializeObject<T>(string inputText);
    }
}
