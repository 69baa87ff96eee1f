/*
 * Provides a sample class whose members cover plain, by-ref, out and optional parameters, nullable
 * arrays, a two-dimensional array property, thrown exceptions, returned .NET objects and a
 * callback to a registered host object. Its only state is its properties, which the methods read
 * and change.
 */
using System;
using System.Linq;
using PowerBuilder;

namespace Sample
{
    /// <summary>
    /// A small bank account of the kind a host user writes, whose members exercise each job.
    /// Array parameters and properties use nullable elements, the types host arrays arrive as.
    /// </summary>
    public class Account
    {
        public Account(string owner, int balance = 100)
        {
            Owner = owner;
            Balance = balance;
        }

        public Account(string owner, double rate)
        {
            Owner = owner;
            // The initializer has already run, so rate replaces the 1.5 at [0, 0] and the other
            // elements keep their values.
            Rates[0, 0] = rate;
        }

        public string Owner { get; set; }
        public int Balance { get; set; }
        /// <summary>
        /// Has no setter, so the host can only read it.
        /// </summary>
        public string Number { get; } = "AC-1001";
        public int?[] History { get; set; } = { 10, 20, 30 };
        public double[,] Rates { get; set; } = { { 1.5, 2.5, 3.5 }, { 4.5, 5.5, 6.5 } };

        public event EventHandler BalanceChanged;

        public int Deposit(int amount)
        {
            Balance += amount;
            BalanceChanged?.Invoke(this, EventArgs.Empty);
            return Balance;
        }

        public bool TryWithdraw(int amount, out int left)
        {
            // An amount above the balance leaves Balance unchanged and returns false, e.g. balance
            // 100 and amount 150 give false with left 100.
            bool bDone = amount <= Balance;
            Balance -= bDone ? amount : 0;
            left = Balance;
            return bDone;
        }

        public void Swap(ref string first, ref string second)
        {
            (first, second) = (second, first);
        }

        public string Greet(string name, string greeting = "Hello")
        {
            return greeting + ", " + name + "!";
        }

        public double Average(double?[] values)
        {
            // Null elements are skipped, so {1, null, 3} averages to 2.
            return values.Where(v => v.HasValue).Average(v => v.Value);
        }

        public string Spell(char?[] letters)
        {
            // Null letters become "_", so {'a', null, 'c'} gives "a_c".
            return new string(letters.Select(c => c ?? '_').ToArray());
        }

        public void Reverse(ref byte?[] data)
        {
            // Reversed in place; the ref parameter returns the array to the host among the out
            // values.
            Array.Reverse(data);
        }

        public int Share(int people)
        {
            return Balance / people;
        }

        public int NameLength(string name)
        {
            return name.Length;
        }

        public int? Entry(int index)
        {
            return History[index];
        }

        public void Freeze(string reason)
        {
            // Always throws, with the owner and reason in the message.
            throw new InvalidOperationException("Account " + Owner + " is frozen: " + reason + ".");
        }

        public Account Open(string owner)
        {
            return new Account(owner, 0);
        }

        public int Transfer(Account to, int amount)
        {
            Balance -= amount;
            to.Balance += amount;
            return to.Balance;
        }

        /// <summary>
        /// Raises the event "ue_notify" on the host object registered under registeredId and
        /// returns the status code and the host's reply.
        /// </summary>
        public string Notify(string registeredId, string message)
        {
            string reply = null;
            int result = RegisteredObject.TriggerEvent(registeredId, "ue_notify", message, ref reply);
            return result + " " + reply;
        }
    }
}
