/*
 * Holds only the id and name of a device that is not paired; the constructor sets both once and
 * they cannot change afterwards.
 */
using System;

namespace ZendaTra.Core
{
    public class UnpairedTlcDevice
    {
        public UnpairedTlcDevice(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }
    }
}
