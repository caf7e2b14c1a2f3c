using System;
using System.Reflection;

namespace InstHost.Runtime
{
	internal partial class DelegateBinder
	{
		internal static Module module;

		internal delegate void ObjectCallback(object o);

		public DelegateBinder()
		{
			InitializeInstance(this);
		}
		static DelegateBinder()
		{
			module = typeof(DelegateBinder).Assembly.ManifestModule;
		}
		internal static void BindDelegates(int typeToken)
		{
			Type type = module.ResolveType(33554432 + typeToken);
			FieldInfo[] fields = type.GetFields();
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo fieldInfo = fields[i];
				MethodInfo methodInfo = (MethodInfo)module.ResolveMethod(fieldInfo.MetadataToken + 100663296);
				fieldInfo.SetValue(null, Delegate.CreateDelegate(type, methodInfo));
			}
		}
	}
}
