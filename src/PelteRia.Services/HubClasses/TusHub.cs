/*
 * A SignalR hub that adds nothing to the behaviour of the base Hub class.
 */
using Microsoft.AspNetCore.SignalR;
using PelteRia.Data.Context;

namespace PelteRia.Services.HubClasses
{
    public class TusHub:Hub
    {
        public TusHub()
        {

        }
    }
}
