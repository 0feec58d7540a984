using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics.Contracts.Internal;

namespace System.Diagnostics.Contracts
{
  // The class below is used by rewritten code from the contract reference assembly and not for direct usage
  // Only rewritten code should call Requires
  internal static class __ContractsRuntime {
    /// <summary>
    /// Each thread gets its own counter, so evaluating a contract on one thread does not affect
    /// another.
    /// </summary>
    [ThreadStatic]
    internal static int insideContractEvaluation;

    [DebuggerNonUserCode]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
    internal static void Requires<TException>(bool condition, string msg, string conditionTxt) where TException : Exception {
      if (!condition) {
        // The failure event is raised before the exception is built, so handlers see every failed
        // precondition, even when the exception type cannot be created.
        string sourceMessage = ContractHelper.RaiseContractFailedEvent(ContractFailureKind.Precondition, msg, conditionTxt, null);
        // A handler that marked the failure handled leaves no message, and nothing is thrown.
        if (sourceMessage == null)
          return;
        Exception e = null;
        ConstructorInfo ci = typeof(TException).GetConstructor(new Type[] { typeof(string), typeof(string) });
        if (ci != null) {
          // ArgumentNullException takes (paramName, message) while other exceptions take (message,
          // innerArg). The first parameter's name decides which order the two strings are passed
          // in.
          if (ci.GetParameters()[0].Name == "paramName")
            e = ci.Invoke(new object[] { msg, sourceMessage }) as Exception;
          else
            e = ci.Invoke(new object[] { sourceMessage, msg }) as Exception;
        }
        else {
          ci = typeof(TException).GetConstructor(new Type[] { typeof(string) });
          if (ci != null)
            e = ci.Invoke(new object[] { sourceMessage }) as Exception;
        }
        // When TException has no (string) or (string, string) constructor, an ArgumentException is
        // thrown instead.
        if (e == null)
          throw new ArgumentException(sourceMessage, msg);

        throw e;
      }
    }
  }
}
