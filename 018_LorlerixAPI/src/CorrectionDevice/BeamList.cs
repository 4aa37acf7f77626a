/*
 * Keeps beams in insertion order and finds them by ChannelID with a linear scan that returns the
 * first match. Add refuses a beam whose ChannelID is already present, so beams added through Add
 * have distinct IDs.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    public class BeamList
    {
        private List<Beam> beams;

        public BeamList()
        {
            beams = new List<Beam>();
        }

        public bool Add(Beam newBeam)
        {
            // The duplicate check goes through the string indexer; a repeated ID returns false and
            // leaves the list unchanged.
            if (BeamExists(newBeam.ChannelID))
                return false;

            beams.Add(newBeam);
            return true;
        }

        public bool BeamExists(string channelID)
        {
            return this[channelID] != null;
        }

        public string GetName(string channelID)
        {
            Beam b = this[channelID];
            if (b != null)
                return b.Name;
            // Fallback name for an ID that no beam has.
            return "Unknown";
        }



        public int Count
        {
            get { return beams.Count; }
        }

        public int IndexOf(Beam beam)
        {
            return beams.IndexOf(beam);
        }

        public Beam this[int i]
        {
            // Positional access; an index outside 0..Count-1 throws from List.
            get { return beams[i]; }
        }

        public Beam this[string id]
        {
            get
            {
                foreach (Beam b in beams)
                {
                    if (b.ChannelID == id)
                        return b;
                }

                // null means no beam has that ChannelID.
                return null;
            }


        }

        /// <summary>
        /// Removes only the first beam with a matching ID; an unknown ID is ignored.
        /// </summary>
        public void Delete(string id)
        {
            Beam toDelete = null;
            foreach (Beam b in beams)
            {
                if (b.ChannelID == id)
                {
                    toDelete = b;
                    break;
                }
            }

            if (toDelete != null)
                beams.Remove(toDelete);
        }

    }
}
