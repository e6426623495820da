/*
 * A generic contract that turns an object into data of type T and back.
 */
namespace Mimenia.SDK {
    public interface ISerializable<T> {
        T Serialize();
        void Deserialize(T _data);
    }
}
