/*
 * Stand-in for the Unity engine's AOT.MonoPInvokeCallbackAttribute, which marks a static method
 * that native code calls back.
 */
namespace AOT
{
	using System;

	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type)
		{
		}
	}
}
