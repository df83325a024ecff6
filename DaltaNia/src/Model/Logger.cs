/*
 * PostSharp method-boundary aspect: on entry to each method it decorates, it writes one log line
 * through LogManager with the method's full name, its arguments and an agent ID taken from the
 * last argument.
 */
using System;
using System.Linq;
using System.Web;
using System.Text;
using PostSharp.Aspects;

namespace DaltaNia.Model
{
    [Serializable]
    class Logger : OnMethodBoundaryAspect 
    {

        public override void OnEntry(MethodExecutionArgs args)
        {
            StringBuilder sb = new StringBuilder();
            // Arguments are joined with commas, with null written as "null"; an argument whose
            // ToString throws is skipped, and the trailing comma is trimmed afterwards.
            foreach (object a in args.Arguments)
            {
                try
                {
                    if (a != null)
                    {
                        sb.Append(a.ToString() + ",");
                    }
                    else
                    {
                        sb.Append("null,");
                    }
                }
                catch (Exception)
                {

                }
               
            }

            string strParams = sb.ToString();
            if (strParams.Length>0)
            {
                strParams = strParams.Substring(0, strParams.Length - 1);
            }


            // The last argument is converted to an int and used as the agent ID; if the lookup or
            // conversion throws, agentId stays null. Example: Del(5, 12) logs
            // "DaltaNia.Model.ExServiceBindingModel.Del (5,12)" with agent 12.
            int? agentId = null;
             try
             {
                 agentId = (int?)System.Convert.ToInt32(args.Arguments[args.Arguments.Count -1]);
             }
             catch
             {
             }
               

            Manager.LogManager.Add(args.Method.DeclaringType.FullName + "." + args.Method.Name + " (" + strParams + ")",agentId);
        }

        public override void OnExit(MethodExecutionArgs args)
        {
        }

    }
}
