/*
 * Builds model objects from a terminal's answers: a ScaleInfo from the <NAME=VALUE> pairs of WINFO.
 */
using JalbeRen.Model;
using JalbeRen.Model.Implementation;
using System;
using System.Text.RegularExpressions;

namespace JalbeRen.IoC
{
    internal static class ObjectFactory
    {
        internal static T New<T>(string data) where T : class
        {
            if (typeof(T) != typeof(IScaleInfo))
                throw new NotSupportedException(typeof(T).Name);
            var info = new ScaleInfo();
            foreach (Match m in Regex.Matches(data, @"<(\w+)=([^>]*)>"))
                typeof(ScaleInfo).GetProperty(m.Groups[1].Value)?.SetValue(info, m.Groups[2].Value);
            return info as T;
        }
    }
}
