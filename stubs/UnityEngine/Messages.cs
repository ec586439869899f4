// Stand-in for the Unity engine's message calls (Awake, OnEnable, OnDisable, OnDestroy, SendMessage):
// finds a parameterless instance method of the given name, public or not, on the most derived type.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

internal static class Messages
{
    private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static bool Send(object target, string method)
    {
        for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
        {
            MethodInfo found = type.GetMethod(method, Declared, null, Type.EmptyTypes, null);
            if (found == null)
                continue;
            try
            {
                found.Invoke(target, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }
        return false;
    }
}
