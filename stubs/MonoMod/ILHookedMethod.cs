// Stand-in for MonoMod's IL hooks (what IL.X.Y += manipulator does): the stand-in body's real IL
// is read with Mono.Cecil, every manipulator edits a copy of it, and the result is compiled into
// a DynamicMethod that X.Y runs in place of its body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using OpCodes = Mono.Cecil.Cil.OpCodes;
using OperandType = System.Reflection.Emit.OperandType;

namespace MonoMod.Cil
{
    /// The IL hooks of one stand-in method body.
    internal sealed class ILHookedMethod<TDelegate> where TDelegate : Delegate
    {
        readonly MethodInfo body;
        readonly TDelegate original;
        List<ILContext.Manipulator> manipulators = new List<ILContext.Manipulator>();

        /// <summary>
        /// Only calls made through Invoke run the manipulators' edits. MonoMod's IL hooks patch the
        /// method itself, so every caller of the hooked method runs the edited body.
        /// </summary>
        public ILHookedMethod(MethodInfo body)
        {
            this.body = body;
            Invoke = original = (TDelegate)body.CreateDelegate(typeof(TDelegate));
        }

        /// The body as a delegate (instance methods take `this` first): the original, or the hooked compile.
        public TDelegate Invoke { get; private set; }

        public void Add(ILContext.Manipulator manipulator) => Rebuild(manipulators.Append(manipulator).ToList());
        public void Remove(ILContext.Manipulator manipulator)
        {
            int i = manipulators.LastIndexOf(manipulator);
            if (i >= 0) Rebuild(manipulators.Where((_, k) => k != i).ToList());
        }

        void Rebuild(List<ILContext.Manipulator> list)
        {
            if (list.Count == 0) Invoke = original;
            else
            {
                var il = ILCompiler.Read(body);
                foreach (var manipulator in list) il.Invoke(manipulator);
                Invoke = (TDelegate)ILCompiler.Compile(il, body).CreateDelegate(typeof(TDelegate));
            }
            manipulators = list;
        }
    }

    internal static class ILCompiler
    {
        static readonly Dictionary<System.Reflection.Module, ModuleDefinition> modules = new Dictionary<System.Reflection.Module, ModuleDefinition>();
        static readonly Dictionary<string, System.Reflection.Emit.OpCode> emitCodes = typeof(System.Reflection.Emit.OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (System.Reflection.Emit.OpCode)f.GetValue(null)).ToDictionary(o => o.Name);

        /// A copy of the method's body, as an ILContext to edit.
        public static ILContext Read(MethodInfo method)
        {
            ModuleDefinition module;
            lock (modules)
                if (!modules.TryGetValue(method.Module, out module))
                    modules[method.Module] = module = ModuleDefinition.ReadModule(method.Module.Assembly.Location, new ReaderParameters { InMemory = true });
            var def = (MethodDefinition)module.LookupToken(method.MetadataToken);
            var copy = new MethodDefinition(def.Name, def.Attributes, def.ReturnType) { HasThis = def.HasThis, DeclaringType = def.DeclaringType };
            foreach (var p in def.Parameters) copy.Parameters.Add(new ParameterDefinition(p.Name, p.Attributes, p.ParameterType));
            var il = new ILContext(copy);
            var from = def.Body;
            var to = copy.Body;
            to.InitLocals = from.InitLocals;
            var localTypes = method.GetMethodBody().LocalVariables;
            foreach (var v in from.Variables)
            {
                to.Variables.Add(new VariableDefinition(v.VariableType));
                il.Imported[v.VariableType] = localTypes[v.Index].LocalType;
            }
            var map = from.Instructions.ToDictionary(i => i, i => Instruction.Create(OpCodes.Nop));
            Instruction Map(Instruction i) => i == null ? null : map[i];
            foreach (var i in from.Instructions)
            {
                var instr = map[i];
                instr.OpCode = i.OpCode;
                instr.Operand = i.Operand switch
                {
                    Instruction target => map[target],
                    Instruction[] targets => targets.Select(Map).ToArray(),
                    VariableDefinition v => to.Variables[v.Index],
                    _ => i.Operand,
                };
                to.Instructions.Add(instr);
            }
            foreach (var h in from.ExceptionHandlers)
                to.ExceptionHandlers.Add(new ExceptionHandler(h.HandlerType)
                {
                    CatchType = h.CatchType, TryStart = Map(h.TryStart), TryEnd = Map(h.TryEnd),
                    FilterStart = Map(h.FilterStart), HandlerStart = Map(h.HandlerStart), HandlerEnd = Map(h.HandlerEnd),
                });
            return il;
        }

        /// The edited body as a DynamicMethod with the signature of `method` (`this` first for instance methods).
        public static DynamicMethod Compile(ILContext il, MethodInfo method)
        {
            var owner = method.DeclaringType;
            var parameters = method.GetParameters().Select(p => p.ParameterType);
            if (!method.IsStatic) parameters = parameters.Prepend(owner);
            var dm = new DynamicMethod(method.Name, method.ReturnType, parameters.ToArray(), owner, true);
            var gen = dm.GetILGenerator();
            var typeArgs = owner.IsGenericType ? owner.GetGenericArguments() : null;
            var methodArgs = method.IsGenericMethod ? method.GetGenericArguments() : null;
            // References from the body resolve through their metadata token; new ones through ILContext.Import.
            object Resolve(object operand) => operand is MemberReference r
                ? il.Imported.TryGetValue(r, out var m) ? m
                : r.MetadataToken.RID != 0 ? method.Module.ResolveMember(r.MetadataToken.ToInt32(), typeArgs, methodArgs)
                : throw new NotSupportedException($"MonoMod stand-in: cannot resolve {r}; make it with ILContext.Import")
                : operand;

            // Resolve throws for a reference that ILContext.Import did not track and that has no
            // metadata token, such as one made directly with Module.ImportReference. MonoMod
            // compiles any Cecil reference.
            var locals = il.Body.Variables.Select(v => gen.DeclareLocal((Type)Resolve(v.VariableType), v.IsPinned)).ToArray();
            var instrs = il.Instrs;
            var labels = instrs.ToDictionary(i => i, i => gen.DefineLabel());
            var handlers = il.Body.ExceptionHandlers;
            bool SameTry(ExceptionHandler a, ExceptionHandler b) => a.TryStart == b.TryStart && a.TryEnd == b.TryEnd;
            void EndBlocks(Instruction at)
            {
                // A block ends after its last clause; inner blocks come first in the list.
                foreach (var h in handlers)
                    if (h.HandlerEnd == at && handlers.Last(g => SameTry(g, h)) == h) gen.EndExceptionBlock();
            }

            foreach (var instr in instrs)
            {
                EndBlocks(instr);
                foreach (var h in handlers)
                {
                    if (h.FilterStart == instr) gen.BeginExceptFilterBlock();
                    if (h.HandlerStart != instr) continue;
                    switch (h.HandlerType)
                    {
                        case ExceptionHandlerType.Catch: gen.BeginCatchBlock((Type)Resolve(h.CatchType)); break;
                        case ExceptionHandlerType.Filter: gen.BeginCatchBlock(null); break;
                        case ExceptionHandlerType.Finally: gen.BeginFinallyBlock(); break;
                        case ExceptionHandlerType.Fault: gen.BeginFaultBlock(); break;
                    }
                }
                foreach (var h in handlers.Reverse())
                    if (h.TryStart == instr && handlers.First(g => SameTry(g, h)) == h) gen.BeginExceptionBlock();
                gen.MarkLabel(labels[instr]);
                // The generator closes filters itself; short forms are emitted in their long form.
                if (instr.OpCode.Code == Code.Endfilter) continue;
                var name = instr.OpCode.Name;
                var code = emitCodes[name.EndsWith(".s") ? name.Substring(0, name.Length - 2) : name];
                switch (Resolve(instr.Operand))
                {
                    case null: gen.Emit(code); break;
                    case Instruction target: gen.Emit(code, labels[target]); break;
                    case Instruction[] targets: gen.Emit(code, targets.Select(t => labels[t]).ToArray()); break;
                    case VariableDefinition v: gen.Emit(code, locals[v.Index]); break;
                    case ParameterDefinition p: gen.Emit(code, (short)p.Sequence); break;
                    case Type t: gen.Emit(code, t); break;
                    case FieldInfo f: gen.Emit(code, f); break;
                    case ConstructorInfo c: gen.Emit(code, c); break;
                    case MethodInfo m: gen.Emit(code, m); break;
                    case string s: gen.Emit(code, s); break;
                    case var value:
                        switch (code.OperandType)
                        {
                            case OperandType.InlineI: gen.Emit(code, Convert.ToInt32(value)); break;
                            case OperandType.InlineI8: gen.Emit(code, Convert.ToInt64(value)); break;
                            case OperandType.ShortInlineR: gen.Emit(code, Convert.ToSingle(value)); break;
                            case OperandType.InlineR: gen.Emit(code, Convert.ToDouble(value)); break;
                            case OperandType.ShortInlineI: gen.Emit(code, Convert.ToByte(value)); break;
                            case OperandType.InlineVar: gen.Emit(code, Convert.ToInt16(value)); break;
                            // Other operand kinds throw here, such as the call site of a calli
                            // instruction. MonoMod compiles these.
                            default: throw new NotSupportedException($"MonoMod stand-in: cannot compile {instr}");
                        }
                        break;
                }
            }
            EndBlocks(null);
            return dm;
        }
    }
}
