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
			GqRmjJvDI8HJSCa2BaN(this);
		}
		static DelegateBinder()
		{
			module = Type.GetTypeFromHandle(typeof(DelegateBinder).TypeHandle).Assembly.ManifestModule;
		}
		internal static void BindDelegates(int typeToken)
		{
			Type type = module.ResolveType(33554432 + typeToken);
			FieldInfo[] fields = type.GetFields();
			int num = 0;
			for (; num < fields.Length; num++)
			{
				FieldInfo fieldInfo = fields[num];
				MethodInfo methodInfo = (MethodInfo)module.ResolveMethod(fieldInfo.MetadataToken + 100663296);
				fieldInfo.SetValue(null, Delegate.CreateDelegate(type, methodInfo));
			}
		}
	}
}
