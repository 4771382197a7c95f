//an object that writes itself into a save (SaveSerializer); it is read back by a static LoadSaveStringA(SaveDeserializer) of its class
public interface ISaveSerializable
{
	void AppendSaveString(SaveSerializer serializer);
}
