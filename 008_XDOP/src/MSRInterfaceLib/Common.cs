/*
 * Exposes the interface library's version as a public, writable static string.
 */
using System;
namespace MSRInterfaceLib
{
    public class Common
    {
        public static string Version = "2021-07-29";
    }
}
