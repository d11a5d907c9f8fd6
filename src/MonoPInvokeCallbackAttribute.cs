/*
 * Attribute taking a type whose constructor discards its argument and stores nothing.
 */
using System;

public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
	public MonoPInvokeCallbackAttribute(Type type) { }
}
