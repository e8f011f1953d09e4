using System;
using System.Reflection;

// Sets serialized fields as the Unity editor's Inspector would, whatever their access level.
public static class Inspector
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	public static T Set<T>(T target, string field, object value)
	{
		for(Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Fields);
			if(f != null)
			{
				f.SetValue(target, value);
				return target;
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
