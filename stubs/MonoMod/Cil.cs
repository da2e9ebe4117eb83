// Stand-in for MonoMod's IL editing (MonoMod.Cil): ILContext holds a copy of a method body as
// Mono.Cecil instructions, ILCursor moves through it, matches patterns and emits new instructions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using MethodBody = Mono.Cecil.Cil.MethodBody;

namespace MonoMod.Cil
{
    public enum MoveType { Before, AfterLabel, After }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        // Objects that emitted code loads by index (EmitDelegate); reflection twins of imported references.
        internal static readonly List<object> References = new List<object>();
        internal readonly Dictionary<MemberReference, object> Imported = new Dictionary<MemberReference, object>();

        public ILContext(MethodDefinition method) => Method = method;

        public MethodDefinition Method { get; }
        public MethodBody Body => Method.Body;
        public ModuleDefinition Module => Method.Module;
        public Collection<Instruction> Instrs => Body.Instructions;

        public void Invoke(Manipulator manip) => manip(this);
        public int IndexOf(Instruction instr) => Instrs.IndexOf(instr);

        /// <summary>
        /// Unlike MonoMod's ILContext.Import, which only imports the member into the module, these
        /// overloads also record the reflection member in Imported so that ILCompiler.Compile can
        /// turn the reference back into it.
        /// </summary>
        public TypeReference Import(Type type) => Track(Module.ImportReference(type), type);
        public FieldReference Import(FieldInfo field) => Track(Module.ImportReference(field), field);
        public MethodReference Import(MethodBase method) => Track(Module.ImportReference(method), method);
        T Track<T>(T reference, object member) where T : MemberReference
        {
            Imported[reference] = member;
            return reference;
        }

        public int AddReference<T>(T value)
        {
            lock (References)
            {
                References.Add(value);
                return References.Count - 1;
            }
        }
    }

    public class ILCursor
    {
        int index;
        bool skipCurrent, afterLabels;

        public ILCursor(ILContext context) => Context = context;

        public ILContext Context { get; }
        public MethodBody Body => Context.Body;
        public Collection<Instruction> Instrs => Context.Instrs;
        public Instruction Next
        {
            get => index < Instrs.Count ? Instrs[index] : null;
            set => Goto(value);
        }

        public ILCursor Goto(Instruction insn, MoveType moveType = MoveType.Before, bool setTarget = false) =>
            Goto(insn == null ? Instrs.Count : Context.IndexOf(insn), moveType, setTarget);
        public ILCursor Goto(int index, MoveType moveType = MoveType.Before, bool setTarget = false)
        {
            if (index < 0) index += Instrs.Count;
            this.index = moveType == MoveType.After ? index + 1 : index;
            afterLabels = moveType == MoveType.AfterLabel;
            // After a match the next search starts past it (MoveType.After already moved past).
            skipCurrent = setTarget && moveType != MoveType.After;
            return this;
        }

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = skipCurrent ? index + 1 : index; i + predicates.Length <= Instrs.Count; i++)
                if (Matches(i, predicates)) return Found(i, moveType, predicates);
            return false;
        }

        bool Matches(int i, Func<Instruction, bool>[] predicates)
        {
            for (int j = 0; j < predicates.Length; j++)
                if (predicates[j] != null && !predicates[j](Instrs[i + j])) return false;
            return true;
        }
        bool Found(int i, MoveType moveType, Func<Instruction, bool>[] predicates)
        {
            Goto(moveType == MoveType.After ? i + Math.Max(predicates.Length, 1) - 1 : i, moveType, true);
            return true;
        }

        public ILCursor Emit(OpCode opcode) => Emit(opcode, (object)null);
        public ILCursor Emit(OpCode opcode, int operand) => Emit(opcode, (object)operand);
        public ILCursor Emit(OpCode opcode, Type operand) => Emit(opcode, (object)operand);
        public ILCursor Emit(OpCode opcode, FieldInfo operand) => Emit(opcode, (object)operand);
        public ILCursor Emit(OpCode opcode, MethodBase operand) => Emit(opcode, (object)operand);
        public ILCursor Emit(OpCode opcode, VariableDefinition operand) => Emit(opcode, (object)operand);
        public ILCursor Emit(OpCode opcode, object operand)
        {
            var instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = opcode;
            instr.Operand = operand switch
            {
                Type t => Context.Import(t),
                FieldInfo f => Context.Import(f),
                MethodBase m => Context.Import(m),
                _ => operand,
            };
            var next = Next;
            if (afterLabels && next != null)
            {
                // MoveType.AfterLabel: branches aimed at Next now reach the new code.
                foreach (var i in Instrs)
                    if (i.Operand == next) i.Operand = instr;
                    else if (i.Operand is Instruction[] targets) for (int k = 0; k < targets.Length; k++) if (targets[k] == next) targets[k] = instr;
            }
            Instrs.Insert(index, instr);
            Goto(index + 1);
            return this;
        }

        public ILCursor EmitGetReference<T>(int id) => Emit(OpCodes.Ldsfld, typeof(ILContext).GetField(nameof(ILContext.References), BindingFlags.NonPublic | BindingFlags.Static))
            .Emit(OpCodes.Ldc_I4, id).Emit(OpCodes.Callvirt, typeof(List<object>).GetMethod("get_Item")).Emit(OpCodes.Unbox_Any, typeof(T));

        // The arguments already pushed are kept in new locals while the delegate is loaded under them.
        public int EmitDelegate<T>(T cb) where T : Delegate
        {
            int id = Context.AddReference(cb);
            var invoke = typeof(T).GetMethod("Invoke");
            var args = invoke.GetParameters().Select(p => new VariableDefinition(Context.Import(p.ParameterType))).ToArray();
            foreach (var v in args) Body.Variables.Add(v);
            foreach (var v in Enumerable.Reverse(args)) Emit(OpCodes.Stloc, v);
            EmitGetReference<T>(id);
            foreach (var v in args) Emit(OpCodes.Ldloc, v);
            Emit(OpCodes.Callvirt, invoke);
            return id;
        }
    }
}
