using System;
using System.Collections.Generic;
using System.Reflection;


namespace QuaneRen.Globals.Service
{
	public abstract class FactoryBase
	{
		/// <summary>
		/// Creates one instance of every concrete class in the loaded assemblies that implements T.
		/// A class without a public parameterless constructor is passed over.
		/// </summary>
		public static T[] LoadByInterface<T>()
		{
			List<T> instances = new List<T>();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in GetTypes(assembly))
				{
					if (type != null && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
						&& typeof(T).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
					{
						instances.Add((T)Activator.CreateInstance(type));
					}
				}
			}
			return instances.ToArray();
		}

		private static Type[] GetTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				// The types that did load are still searched.
				return e.Types;
			}
		}
	}
}
