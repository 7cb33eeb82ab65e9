using System;

namespace EvnoVex
{
	// structure responsible for internal verification and
	// manipulation of only one trace event
	public abstract class ITrcEvent
	{
		// tid of the process sent in the event
		public int _tid;
		// type of this event
		public E_TrcEvent _eventType;

		// constructor from serialized data
		public abstract ITrcEvent Create(string line);
		// sends its data to stdout
		public abstract override string ToString();

		// Constructor.
		protected ITrcEvent(int tid, E_TrcEvent eventType)
		{
			// Events are tagged with the thread id and type when built, for filtering by
			// consumers.
			_tid = tid;
			_eventType = eventType;
		}

		// Constants and Statics.
		// Note: Please notice that there are 2 EVENT_DELIM values -
		// - This dup is required because of fb 68703.
		//   (in addition to fb 68563 which I didn't know that is same defect).
		// - Please notice that there is a similar workarround in CTracerString::ResetIterator().
		// - Also, DenaliEventsReader::GetNextLine() is affected.
		// --> See also fb 68711.
		public static string EVENT_DELIM = ",;";
        
		/// <summary>
		/// Index of the event type field in a split event line.
		/// </summary>
		public static int EVENT_TYPE_POS = 1;

	}
	public class InvalidEventFormat : ApplicationException
	{
		// needs a contructor because of exception better overriden w/o it
		public InvalidEventFormat(){}
	}
}
