// Stand-in for the optional HudLayout plug-in, which lets the player move registered UI. It keeps
// each registration and prints a line for it; it moves nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HudLayout
{
    public static class HudLayoutApi
    {
        /// <summary>One registered piece of UI.</summary>
        public sealed class Registration
        {
            public string Id;
            public RectTransform Target;
            public string Label;
        }

        public static readonly List<Registration> Registrations = new List<Registration>();

        public static void Register(string id, RectTransform target, string label)
        {
                Registrations.Add(new Registration { Id = id, Target = target, Label = label });
                Console.WriteLine("HudLayout: registered " + id + " (" + label + ")");
        }
    }
}
