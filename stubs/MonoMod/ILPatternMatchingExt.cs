// Stand-in for MonoMod's ILPatternMatchingExt: instruction tests for ILCursor searches. Members
// match by declaring type full name and member name, as MonoMod does.
using System;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public static class ILPatternMatchingExt
    {
        public static bool MatchLdarg(this Instruction instr, int value) => instr.MatchLdarg(out int v) && v == value;
        public static bool MatchLdarg(this Instruction instr, out int value)
        {
            var code = instr.OpCode.Code;
            bool ok = code >= Code.Ldarg_0 && code <= Code.Ldarg_3 || code == Code.Ldarg || code == Code.Ldarg_S;
            value = !ok ? 0 : instr.Operand is ParameterDefinition p ? p.Sequence : instr.Operand == null ? code - Code.Ldarg_0 : Convert.ToInt32(instr.Operand);
            return ok;
        }

        public static bool MatchLdsfld(this Instruction instr, FieldInfo field) => Member(instr, Code.Ldsfld, field.DeclaringType, field.Name);
        public static bool MatchCall<T>(this Instruction instr, string name) => Member(instr, Code.Call, typeof(T), name);

        static bool Member(Instruction instr, Code code, Type type, string name) =>
            instr.OpCode.Code == code && instr.Operand is MemberReference m && m.Name == name && SameType(m.DeclaringType, type);

        // Generic parameters match anything.
        static bool SameType(TypeReference r, Type t)
        {
            r = r.GetElementType();
            while (t.HasElementType) t = t.GetElementType();
            if (r.IsGenericParameter || t.IsGenericParameter) return true;
            if (t.IsGenericType) t = t.GetGenericTypeDefinition();
            return r.FullName == t.FullName.Replace('+', '/');
        }
    }
}
