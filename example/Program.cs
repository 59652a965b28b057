// Does the web view host's part: creates AgentConnection on a connection to the stand-in agent
// service, prints its events, and calls its public methods as the page's script would, one line of
// standard input per call: a method name and its arguments, separated by spaces, the last argument
// taking the rest of the line.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DryFireAgentConnection;
using Stubs;
using Windows.ApplicationModel.AppService;

var (pageEnd, agentEnd) = AppServiceConnection.CreatePair();
new AgentService(agentEnd);
var agent = new AgentConnection(pageEnd);
agent.AgentEvent += (sender, e) => Console.WriteLine($"AgentEvent {e.GetConnection()}: {e.GetData()}");

String line;
while ((line = Console.ReadLine()) != null)
{
    String[] words = line.Split(' ', 2);
    MethodInfo method = typeof(AgentConnection).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
        .FirstOrDefault(m => !m.IsSpecialName && m.Name.Equals(words[0], StringComparison.OrdinalIgnoreCase));
    if (method == null)
    {
        Console.WriteLine($"There is no {words[0]}");
        continue;
    }
    ParameterInfo[] parameters = method.GetParameters();
    String[] arguments = words.Length > 1 ? words[1].Split(' ', parameters.Length) : new String[0];
    try
    {
        object result = method.Invoke(agent, parameters
            .Select((p, i) => Convert.ChangeType(arguments[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
        if (method.ReturnType != typeof(void))
        {
            Console.WriteLine(result);
        }
    }
    catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException)
    {
        Console.WriteLine($"{method.Name} takes {String.Join(", ", parameters.Select(p => p.ParameterType.Name + " " + p.Name))}");
    }
}
