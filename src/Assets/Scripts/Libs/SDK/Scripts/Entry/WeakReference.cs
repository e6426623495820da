/*
 * Typed wrapper over System.WeakReference whose target is read back as T, or as null once it has
 * been collected or is of another type. Equality compares the current targets, so two separate
 * wrappers of the same live object are equal. The true and false operators let a reference be
 * tested directly in conditions by whether its target is still alive.
 */
using System;
using JetBrains.Annotations;

namespace Mimenia.SDK
{
	public class WeakReference<T> : WeakReference where T : class
	{
		public WeakReference(T _value) : base(_value) {}

		[CanBeNull]
		public T Get()
		{
			return Target as T;
		}

		public bool Exists()
		{
			return Get() != null;
		}


		#region Static methods and operators
		[CanBeNull]
		public static T Get(WeakReference<T> _ref)
		{
			if (ReferenceEquals(_ref, null)) return null;
			return _ref.Get();
		}

		public static bool Exists(WeakReference<T> _ref)
		{
			return Get(_ref) != null;
		}




		public void Set(T _value)
		{
			Target = _value;
		}

		public static implicit operator T(WeakReference<T> _ref)
		{
			return _ref.Get();
		}

		public static implicit operator WeakReference<T>(T _value)
		{
			return new WeakReference<T>(_value);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}
		
		public static bool operator ==(WeakReference<T> f1, object f2)
		{
			if (ReferenceEquals(f1, f2)) return true;

			// The cast selects the typed overload, which compares targets rather than wrapper
			// identity.
			if (f2 is WeakReference<T>) return f1 == (WeakReference<T>)f2;
			
			return false;
		}
		
		public static bool operator !=(WeakReference<T> f1, object f2)
		{
			return !(f1 == f2);
		}

		public static bool operator ==(object f1, WeakReference<T> f2)
		{
			return f2 == f1;
		}
		
		public static bool operator !=(object f1, WeakReference<T> f2)
		{
			return f2 != f1;
		}

		public static bool operator ==(WeakReference<T> f1, WeakReference<T> f2)
		{
			if (ReferenceEquals(f1, f2)) return true;
			
			// Two wrappers whose targets have both been collected compare equal, because both
			// sides read as null.
			return Get(f1) == Get(f2);
		}
		
		public static bool operator !=(WeakReference<T> f1, WeakReference<T> f2)
		{
			return !(f1 == f2);
		}

		public static bool operator true(WeakReference<T> _ref)
		{
			return Exists(_ref);
		}

		public static bool operator false(WeakReference<T> _ref)
		{
			return !Exists(_ref);
		}

		public override int GetHashCode()
		{
			T t = Get();
			// The hash follows the target, so a wrapper's hash changes to -1 once its target is
			// collected.
			return t == null ? -1 : t.GetHashCode();
		}
		#endregion
	}
}
