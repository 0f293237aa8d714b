// A working replacement for the iFruitAddon2 phone library, which no registry serves: the contacts that a
// script adds, a player's dial by name answered after the contact's DialTimeout, and the hang-up.
// Dial and Call (the contact now on the line) are its own, for the host that plays the player.
using System;
using System.Collections.Generic;
using GTA;

namespace iFruitAddon2
{
    public enum ContactIcon { Blank }

    public class iFruitContact
    {
        public iFruitContact(string name)
        {
            Name = name;
        }

        public event Action<iFruitContact> Answered;
        public string Name { get; }
        public int DialTimeout { get; set; }
        public bool Active { get; set; }
        public ContactIcon Icon { get; set; }

        internal void Answer()
        {
            Answered?.Invoke(this);
        }
    }

    public class CustomiFruit
    {
        private static int dialTime;
        private static int hangUpTime;
        private static bool answered;

        public static string Call { get; private set; }
        public List<iFruitContact> Contacts { get; } = new List<iFruitContact>();

        public static void Dial(string name)
        {
            Call = name;
            dialTime = Game.GameTime;
            hangUpTime = int.MaxValue;
            answered = false;
        }

        public void Update()
        {
            if (Call != null && Game.GameTime >= hangUpTime)
            {
                Call = null;
            }
            iFruitContact contact = Contacts.Find(c => c.Name == Call);
            if (contact != null && contact.Active && !answered && Game.GameTime - dialTime >= contact.DialTimeout)
            {
                answered = true;
                contact.Answer();
            }
        }

        public void Close(int delay)
        {
            hangUpTime = Game.GameTime + delay;
        }
    }
}
