namespace System.Diagnostics.Contracts {
    using System;
    using System.Diagnostics;

    using System.Diagnostics.Contracts;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.ConstrainedExecution;
    using System.Reflection;

    /// <summary>
    /// Runtime support for the contract rewriter; this Requires is what turns a failed precondition
    /// into the chosen exception.
    /// </summary>
    internal static class __ContractsRuntime 
    {
        /// <summary>
        /// Per-thread, so each thread tracks its own nesting of contract checks.
        /// </summary>
        [ThreadStatic]
        internal static int insideContractEvaluation;

        [DebuggerNonUserCode]
        [ReliabilityContract (Consistency.WillNotCorruptState, Cer.MayFail)]
        internal static void Requires<TException>(bool condition, string msg, string conditionTxt ) where TException : Exception {
            if (!condition) {
                string displayMessage =
                    Internal.ContractHelper.RaiseContractFailedEvent(ContractFailureKind.Precondition, msg, conditionTxt, null);
                // A handler that marked the failure handled leaves no message, and nothing is thrown.
                if (displayMessage == null)
                    return;
                // To avoid infinite loops when the developer doesn't provide a message argument, they can  
                // hijack the constructor.  Declaring a custom exception type that hides the (String, String) constructor 
                // will cause the constructor to try the overload with exactly 1 string.
                // A parameter name is fine too.
                Exception exceptionToThrow = null;
                // Prefer a constructor taking (paramName, message), as ArgumentNullException has,
                // so the parameter name is kept.
                ConstructorInfo constructor = typeof(TException).GetConstructor(
                    BindingFlags.CreateInstance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                    null, CallingConventions.Standard, new Type[] { typeof(string), typeof(string) }, null);
                // ArgumentException's (string, string) constructor takes the message first, so it
                // fails this check and falls to the one-string constructor.
                if (constructor != null && constructor.GetParameters()[0].Name == "paramName") {
                    exceptionToThrow = constructor.Invoke(new object[] { msg, displayMessage }) as Exception;
                }
                else {
                    constructor = typeof(TException).GetConstructor(BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, CallingConventions.Standard, new[] { typeof(string) }, null);
                    if (constructor != null)
                        exceptionToThrow = constructor.Invoke(new object[] { displayMessage }) as Exception;
                }

                // The last ditch effort, this will only happen when the developer supplies a custom Exception that doesn't contain the conversion constructors.
                if (exceptionToThrow == null)
                    throw new ArgumentException(displayMessage, msg);

                throw exceptionToThrow;
            }
        }

    }
}
