/*
 * Pairs a Ticket with its B2BCliente, and groups such pairs under a B2BCliTask and an optional
 * task Guid. ToString gives short labels for either.
 */
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiFactory2net8.Services.Models
{
    public class OfTckB2B2Send
    {
        public Ticket Ticket { get; set; }
        public B2BCliente B2BCliente { get; set; }

        public override string ToString()
        {
            // Returns the client's bcl_Nome, or null when no client is set.
            return B2BCliente?.bcl_Nome;
        }
    }


    public class GrOfTckB2B2Send
    {
        public Guid? IdOfTask { get; set; }
        public B2BCliTask CliTask { get; set; }
        public List<OfTckB2B2Send> Tickets { get; set; }

        /// <summary>
        /// For three tickets, the label is "3" followed by the first ticket's client text; nothing
        /// is appended when that client is null. An empty list gives "EMPTY".
        /// </summary>
        public override string ToString()
        {
            if (Tickets.Count > 0)
                return Tickets.Count.ToString() + Tickets.FirstOrDefault().B2BCliente?.ToString();
            else
                return "EMPTY";
        }
    }


}
