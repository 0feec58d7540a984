// Stand-in for the Code Contracts binary rewriter (ccrewrite), which can't be had here.
// It rewrites each call of Contract.Requires<TException>(condition) in an assembly into a call
// of that assembly's own System.Diagnostics.Contracts.__ContractsRuntime.Requires<TException>(
// condition, null, null), as the real rewriter does for runtime checking; without it every
// Requires<TException> throws whatever the condition.
namespace CcRewrite
{
    using System;
    using System.IO;
    using System.Linq;

    using Mono.Cecil;
    using Mono.Cecil.Cil;
    using Mono.Cecil.Rocks;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            string path = args[0];
            string pdbPath = Path.ChangeExtension(path, ".pdb");
            bool symbols = File.Exists(pdbPath);
            var readerParameters = new ReaderParameters
                {
                    ReadSymbols = symbols,
                    SymbolStream = symbols ? new MemoryStream(File.ReadAllBytes(pdbPath)) : null
                };
            using (ModuleDefinition module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)), readerParameters))
            {
                TypeDefinition runtime = module.GetType("System.Diagnostics.Contracts.__ContractsRuntime");
                if (runtime == null)
                {
                    Console.Error.WriteLine("ccrewrite: " + path + " holds no System.Diagnostics.Contracts.__ContractsRuntime");
                    return 1;
                }

                MethodDefinition requires = runtime.Methods.Single(method => method.Name == "Requires");
                int count = 0;
                foreach (MethodDefinition method in module.GetTypes().SelectMany(type => type.Methods).Where(method => method.HasBody))
                {
                    var calls = method.Body.Instructions.Where(IsRequiresCall).ToList();
                    if (calls.Count == 0)
                    {
                        continue;
                    }

                    method.Body.SimplifyMacros();
                    ILProcessor il = method.Body.GetILProcessor();
                    foreach (Instruction call in calls)
                    {
                        var target = new GenericInstanceMethod(requires);
                        target.GenericArguments.Add(((GenericInstanceMethod)call.Operand).GenericArguments[0]);

                        // The call itself becomes the first new instruction, so a branch to it
                        // still lands at the start of the check.
                        call.OpCode = OpCodes.Ldnull;
                        call.Operand = null;
                        Instruction second = il.Create(OpCodes.Ldnull);
                        il.InsertAfter(call, second);
                        il.InsertAfter(second, il.Create(OpCodes.Call, target));
                        count++;
                    }

                    method.Body.OptimizeMacros();
                }

                module.Write(path, new WriterParameters { WriteSymbols = symbols });
                Console.WriteLine("ccrewrite: " + count + " preconditions rewritten in " + Path.GetFileName(path));
            }

            return 0;
        }

        private static bool IsRequiresCall(Instruction instruction)
        {
            var method = instruction.Operand as GenericInstanceMethod;
            return instruction.OpCode == OpCodes.Call && method != null && method.Name == "Requires"
                && method.Parameters.Count == 1
                && method.DeclaringType.FullName == "System.Diagnostics.Contracts.Contract";
        }
    }
}
