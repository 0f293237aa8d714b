using System;
using System.IO;
using System.Text.RegularExpressions;
using GTA;
using iFruitAddon2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaPlug.Tests
{
    public class MainTests
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Main script;

        public MainTests()
        {
            World.Reset();
            CustomiFruit.Dial(null);
            Console.SetOut(output);
            script = new Main();
            Wait(50);
        }

        private void Wait(int ms)
        {
            for (int time = 0; time < ms; time += 50)
            {
                script.Frame(50);
            }
        }

        [Fact]
        public void FirstTickNotifiesTheLoadOnce()
        {
            Wait(500);
            Assert.Single(Regex.Matches(output.ToString(), "notify: ~r~DaPlug ~w~1.2 ~w~by ~b~@mod_author ~w~loaded\r?\n"));
        }
    }
}
