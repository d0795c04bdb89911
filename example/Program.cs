/*
 * Lists the report database's templates, each with the number of fields its map holds, and its
 * auto texts, bodies first and then the others. When more arguments are given, it also prints the
 * root element of a named data window and the tabs of a named DWC. Every read goes through one
 * DWHelper built from the first argument.
 */
using System;
using System.Collections.Generic;

using FieldsHelper;

namespace Example
{
    /// <summary>
    /// Prints what a report database holds, read through FieldsHelper.
    /// Usage: Example.exe CONNECTION_STRING [DATAWINDOW_NAME [DWC_NAME]]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            DWHelper helper = new DWHelper(args[0]);

            foreach (KeyValuePair<string, decimal> template in helper.GetTemplates())
            {
                // Each template's map is loaded by key, one GetTemplate call per template, so that
                // its fields can be counted.
                Console.WriteLine("template {0} (key {1}): {2} fields", template.Key, template.Value, helper.GetTemplate(template.Value).Fields.Count);
            }

            // Each kind of auto text comes from its own call. The true pass lists bodies, and the
            // false pass then lists the others.
            foreach (bool bodies in new bool[] { true, false })
            {
                foreach (KeyValuePair<string, decimal> autoText in helper.GetAutoTexts(bodies))
                {
                    Console.WriteLine("{0} {1} (key {2})", bodies ? "auto text body" : "other auto text", autoText.Key, autoText.Value);
                }
            }

            if (args.Length > 1)
            {
                DataWindow dw = helper.GetDW(args[1]);
                Console.WriteLine("data window {0}: root element {1}", dw.Name, dw.Definition.Name);
            }

            if (args.Length > 2)
            {
                foreach (KeyValuePair<string, string> tab in helper.GetDWC(args[2]))
                {
                    Console.WriteLine("DWC {0} tab {1}: {2}", args[2], tab.Key, tab.Value);
                }
            }
        }
    }
}
