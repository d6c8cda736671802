/*
 * Base class for objects tied to one TeamPlaySession, which is fixed at construction, and carrying
 * an internally set last-update time.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    public class SessionObject
    {
        protected SessionObject(TeamPlaySession session)
        {
            Session = session;
        }

        public TeamPlaySession Session { get; private set; }

        public DateTime LastUpdate { get; internal set; }
    }
}
