/*
 * Runs one station round from the command line. It logs the operator in at the resource, checks
 * that the serial's route allows that resource, and then records an OK pass. Each step runs only
 * if the one before it passed, and each prints its result and message. A wrong argument count
 * returns 2, any failed step returns 1, and full success returns 0.
 */
using System;
using RALLEREL.MES;

namespace Example
{
    /// <summary>
    /// 工站一轮：校验操作员与岗位资源，校验流程，OK过站
    /// Example.exe &lt;user&gt; &lt;password&gt; &lt;resource&gt; &lt;SN&gt;
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: Example.exe <user> <password> <resource> <SN>");
                return 2;
            }
            // The single message variable is overwritten by each call, so each printout shows only
            // that call's text.
            string user = args[0], password = args[1], resource = args[2], sn = args[3], message;
            MESHelper mes = new MESHelper();
            bool passed = mes.CheckUserAndResourcePassed(user, resource, password, out message);
            Console.WriteLine("CheckUserAndResourcePassed: " + passed + " " + message);
            if (passed)
            {
                passed = mes.CheckRoutePassed(sn, resource, out message);
                Console.WriteLine("CheckRoutePassed: " + passed + " " + message);
            }
            if (passed)
            {
                passed = mes.SetPcbaData(sn, resource, user, "OK", "", out message);
                Console.WriteLine("SetPcbaData: " + passed + " " + message);
            }
            return passed ? 0 : 1;
        }
    }
}
