/*
 * Wraps a System.Type so Unity can serialize it. Before serialization the type's
 * assembly-qualified name goes into the serialized string field, and after deserialization the
 * type is looked up again from that name. Implicit conversions to and from Type, plus equality
 * that compares the wrapped types, let it stand in for a plain Type.
 */
using System;
using UnityEngine;

[Serializable]
public class TypeSerialized : ISerializationCallbackReceiver
{
	private Type type = null;
	[SerializeField] private string typeName;

	public Type Type
	{
		get { return type; }
	}

	private TypeSerialized(Type _type)
	{
		type = _type;
	}

	public static implicit operator Type(TypeSerialized d) 
	{
		return GetType(d);
	}
	
	public static implicit operator TypeSerialized(Type d) 
	{
		return new TypeSerialized(d);
	}

	public override bool Equals(object obj)
	{
		// A null argument counts as equal only when no type is wrapped.
		if (type == null && obj == null) return true;
		var typed = obj as TypeSerialized;
		return typed == null ? false : this == typed;
	}
	
	public override int GetHashCode()
	{
		Type t = GetType(this);
		return t == null ? -1 : t.GetHashCode();
	}
	
	public static  Type GetType(TypeSerialized _type)
	{
		if (ReferenceEquals(_type, null)) return null;
		return _type.type;
	}
	
	public static bool operator ==(TypeSerialized f1, TypeSerialized f2)
	{
		if (ReferenceEquals(f1, f2)) return true;
		
		return GetType(f1) == GetType(f2);
	}
	
	public static bool operator !=(TypeSerialized f1, TypeSerialized f2)
	{
		return !(f1 == f2);
	}

	public override string ToString()
	{
		return Type != null ? Type.Name : string.Empty;
	}

	#region Interface implementation
	public virtual void OnAfterDeserialize ()
	{
		// Type.GetType returns null for a name it cannot resolve, so the wrapper then holds no
		// type.
		type = typeName != null ? Type.GetType(typeName) : null;
	}
	
	public virtual void OnBeforeSerialize ()
	{
		// The name is written only while still null, so a stored name is never overwritten.
		if (typeName == null && type != null) typeName = type.AssemblyQualifiedName;
	}
	#endregion
}
