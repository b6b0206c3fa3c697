using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MesWork.General
{
    /// <summary>
    /// Calls a method of a plug-in assembly by name (MisDataFun.TransferInfToMES →
    /// MesServerFunctions.FunctionMES.FunWork).
    /// </summary>
    public class Reflection
    {
        /// <summary>
        /// Creates nameSpace.className (no instance for a static class), invokes methodName with
        /// args (the overload is chosen by the arguments' types) and returns the result as text,
        /// "" for void or null. An exception thrown by the method is rethrown as it is.
        /// </summary>
        public static string ReflectionMethod(Assembly asm, string nameSpace, string className, string methodName, object[] args)
        {
            Type type = asm.GetType(string.IsNullOrEmpty(nameSpace) ? className : nameSpace + "." + className, true);
            object target = type.IsAbstract ? null : Activator.CreateInstance(type);
            object result;
            try
            {
                result = type.InvokeMember(methodName,
                    BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static,
                    null, target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            return result == null ? "" : result.ToString();
        }
    }
}
