// Stand-in of the NGUI plug-in (EventDelegate, NGUITools): written from the app's calls, not a copy of NGUI.
// An EventDelegate names a method of a target component; Execute finds it by reflection and calls it
// with the values of its parameters (Parameter.obj, or a value set directly).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public Type expectedType = typeof(void);
        object mValue;
        bool mHasValue;

        public Parameter() { }

        public object value
        {
            get => mHasValue ? mValue : obj;
            set { mValue = value; mHasValue = true; }
        }
    }

    MonoBehaviour mTarget;
    string mMethodName;
    Callback mCallback;
    MethodInfo mMethod;
    Parameter[] mParameters;
    public bool oneShot;

    public EventDelegate() { }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    MethodInfo Method
    {
        get
        {
            if (mMethod == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
                for (var t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
                    mMethod = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                               .FirstOrDefault(m => m.Name == mMethodName);
            return mMethod;
        }
    }

    /// <summary>One entry per parameter of the target method, with its expected type.</summary>
    public Parameter[] parameters
    {
        get
        {
            if (mParameters == null)
            {
                var ps = Method?.GetParameters() ?? Array.Empty<ParameterInfo>();
                mParameters = ps.Select(p => new Parameter { expectedType = p.ParameterType }).ToArray();
            }
            return mParameters;
        }
    }

    static object Convert(object v, Type want)
    {
        if (want == null || want == typeof(void)) return v;
        if (v == null || (v is UnityEngine.Object uo && !uo)) return want.IsValueType ? Activator.CreateInstance(want) : null;
        if (want.IsInstanceOfType(v)) return v;
        if (v is Component c && want == typeof(GameObject)) return c.gameObject;
        if (v is GameObject g && typeof(Component).IsAssignableFrom(want)) return g.GetComponent(want);
        if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(want)) return System.Convert.ChangeType(v, want);
        return v;
    }

    /// <summary>Calls the method; false when the target is gone or has no such method.</summary>
    public bool Execute()
    {
        if (mCallback != null) { mCallback(); return true; }
        if (!mTarget) return false;
        var m = Method;
        if (m == null) { Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType()); return false; }
        var ps = m.GetParameters();
        var args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            args[i] = Convert(i < parameters.Length ? parameters[i].value : null, ps[i].ParameterType);
        try { m.Invoke(mTarget, args.Length == 0 ? null : args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            var del = list[i];
            if (del == null) { list.RemoveAt(i); continue; }
            del.Execute();
            if (i >= list.Count) break;
            if (list[i] != del) continue;
            if (del.oneShot) { list.RemoveAt(i); continue; }
            ++i;
        }
    }

    public override string ToString() => mCallback != null ? "[delegate]" : (mTarget ? mTarget.GetType().Name : "null") + "/" + mMethodName;
}

public static class NGUITools
{
    /// <summary>Marks an object as changed for the editor; nothing to do at run time.</summary>
    public static void SetDirty(UnityEngine.Object obj) { }
}
