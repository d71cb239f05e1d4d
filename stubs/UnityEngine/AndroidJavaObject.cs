/*
 * Stand-in for the Unity engine's JNI bridge (AndroidJavaObject, AndroidJavaClass,
 * AndroidJavaProxy, AndroidJavaRunnable). It reaches a stand-in Java world written in C#, the
 * classes of namespace Android: a Java class is found by its simple name (AlertDialog$Builder is
 * the class Builder nested in AlertDialog), its methods and fields by reflection. What isn't there
 * throws, as JNI does.
 */
namespace UnityEngine
{
	using System;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.ExceptionServices;

	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		private readonly Type javaClass;
		private object javaObject;

		public AndroidJavaObject(string className, params object[] args)
		{
			javaClass = FindClass(className);
			try
			{
				javaObject = Activator.CreateInstance(javaClass, Unwrap(args));
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		protected AndroidJavaObject(Type javaClass, object javaObject)
		{
			this.javaClass = javaClass;
			this.javaObject = javaObject;
		}

		public void Call(string methodName, params object[] args)
		{
			CallMethod(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return (T)ToCSharp(CallMethod(methodName, args), typeof(T));
		}

		public T Get<T>(string fieldName)
		{
			var field = javaClass.GetField(fieldName);
			if (field == null)
			{
				throw new MissingFieldException(javaClass.Name, fieldName);
			}
			return (T)ToCSharp(field.GetValue(javaObject), typeof(T));
		}

		public void Dispose()
		{
			javaObject = null;
		}

		protected static Type FindClass(string className)
		{
			var simpleName = className.Substring(className.LastIndexOf('.') + 1).Replace('$', '+');
			var type = typeof(AndroidJavaObject).Assembly.GetType("Android." + simpleName);
			if (type == null)
			{
				throw new TypeLoadException("java.lang.ClassNotFoundException: " + className);
			}
			return type;
		}

		/// <summary>
		/// Java objects reach C# wrapped where C# asks for an AndroidJavaObject; strings,
		/// primitives and their arrays come as themselves.
		/// </summary>
		internal static object ToCSharp(object value, Type type)
		{
			if (value == null)
			{
				return null;
			}
			if (type == typeof(AndroidJavaObject))
			{
				return new AndroidJavaObject(value.GetType(), value);
			}
			if (type == typeof(AndroidJavaObject[]))
			{
				return ((Array)value).Cast<object>().Select(o => (AndroidJavaObject)ToCSharp(o, typeof(AndroidJavaObject))).ToArray();
			}
			return value;
		}

		internal static object Invoke(MethodInfo method, object target, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		private static object[] Unwrap(object[] args)
		{
			return args.Select(a => a is AndroidJavaObject o ? o.javaObject : a).ToArray();
		}

		private object CallMethod(string methodName, object[] args)
		{
			args = Unwrap(args);
			var method = javaClass.GetMethods().FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), args));
			if (method == null)
			{
				throw new MissingMethodException(javaClass.Name, methodName);
			}
			return Invoke(method, javaObject, args);
		}

		private static bool Fits(ParameterInfo[] parameters, object[] args)
		{
			return parameters.Length == args.Length
				&& parameters.Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(fits => fits);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(FindClass(className), null)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return Get<T>(fieldName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Call<T>(methodName, args);
		}
	}

	/// <summary>
	/// A C# object that implements a Java interface: the Java side calls it through Invoke.
	/// </summary>
	public class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface)
		{
		}

		public virtual object Invoke(string methodName, object[] args)
		{
			var method = GetType().GetMethod(methodName);
			if (method == null)
			{
				throw new MissingMethodException(GetType().Name, methodName);
			}
			var parameters = method.GetParameters();
			return AndroidJavaObject.Invoke(method, this, args.Select((a, i) => AndroidJavaObject.ToCSharp(a, parameters[i].ParameterType)).ToArray());
		}
	}
}
