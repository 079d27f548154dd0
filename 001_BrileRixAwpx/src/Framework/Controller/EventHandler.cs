using System;
using System.Reflection;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Framework.Controller {

/// <summary>
/// A page handler method that handles a submit action or a request parameter. A submit handler
/// is a public instance method "AwpxForward Name(AwpxSubmitHandlerEvent)", a param handler one
/// "AwpxForward Name(AwpxParamHandlerEvent)". DiscoverHandlers registers every such method of a
/// page handler class under its own name: as the action a submit handler handles, as the
/// parameter (binding) a param handler handles. A null result lets the request go on.
/// </summary>
public class EventHandler {

	private MethodInfo Method;

	private EventHandler(MethodInfo method) {
		Method = method;
	}

	public virtual String GetMethodName() {
		return Method.Name;
	}

	internal static void DiscoverHandlers(PageHandlerDefinition definition, Type pageHandlerClass) {
		MethodInfo[] methods = pageHandlerClass.GetMethods(BindingFlags.Public | BindingFlags.Instance);
		for (int i = 0; i < methods.Length; i++) {
			if (IsHandler(methods[i], typeof(SubmitHandlerEvent))) {
				definition.RegisterSubmitHandler(methods[i].Name, methods[i].Name);
			} else if (IsHandler(methods[i], typeof(ParamHandlerEvent))) {
				definition.RegisterParamHandler(methods[i].Name, methods[i].Name);
			}
		}
	}

	/// <summary>
	/// Returns null when the class has no submit handler of that name.
	/// </summary>
	public static EventHandler GetSubmitHandler(Type pageHandlerClass, String methodName) {
		return GetHandler(pageHandlerClass, methodName, typeof(SubmitHandlerEvent));
	}

	/// <summary>
	/// Returns null when the class has no param handler of that name.
	/// </summary>
	public static EventHandler GetParamHandler(Type pageHandlerClass, String methodName) {
		return GetHandler(pageHandlerClass, methodName, typeof(ParamHandlerEvent));
	}

	private static EventHandler GetHandler(Type pageHandlerClass, String methodName, Type eventType) {
		MethodInfo[] methods = pageHandlerClass.GetMethods(BindingFlags.Public | BindingFlags.Instance);
		for (int i = 0; i < methods.Length; i++) {
			if (methods[i].Name.Equals(methodName) && IsHandler(methods[i], eventType)) {
				return new EventHandler(methods[i]);
			}
		}
		return null;
	}

	private static bool IsHandler(MethodInfo method, Type eventType) {
		ParameterInfo[] parameters = method.GetParameters();
		return parameters.Length == 1
			&& eventType.IsAssignableFrom(parameters[0].ParameterType)
			&& typeof(AwpxForward).IsAssignableFrom(method.ReturnType);
	}

	/// <summary>
	/// Calls the method on the page handler; an exception it throws is rethrown as is.
	/// </summary>
	public virtual AwpxForward Execute(AwpxPageHandler pageHandler, BrileRix.Framework.Util.JEventObject ev) {
		try {
			return (AwpxForward) Method.Invoke(pageHandler, new Object[] { ev });
		} catch (TargetInvocationException e) {
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			throw;
		}
	}

	public override String ToString() {
		return Method.DeclaringType.FullName + "." + Method.Name;
	}
}
}
