using System.Collections.Generic;
using UnityEngine;

/*
GearController keeps track of the rotating gear queue, telling each SmallGear when they can rotate so they don't all rotate at once.
*/
public class GearController
{

	private List<SmallGear> _gearQueue;

	public GearController()
	{
		_gearQueue = new List<SmallGear>();
	}

	public void reset()
	{
		_gearQueue.Clear();
	}

	public void addGearToQueue( SmallGear gear )
	{
		// dont add a gear if there, return
		if ( _gearQueue.Contains( gear ) )
		{
			return;
		}

		// add gear to queue
		_gearQueue.Add( gear );

		// if the first gear in the queue, start rotating
		if ( _gearQueue.Count == 1 )
		{
			gear.onFrontOfGearQueue();
		}
	}

	/// <summary>
	/// Only the gear at the front may report done; any other caller is logged and ignored, leaving
	/// the queue untouched.
	/// </summary>
	public void onGearDoneRotating( SmallGear gear )
	{
		// sanity checks
		if ( _gearQueue.Count == 0 || _gearQueue[ 0 ] != gear )
		{
			Debug.LogError( "GearController: No gear in list, or the gear that finished rotating wasn't in the list!" );
			return;
		}
		else
		{
			// otherwise, grab the next gear in the list and tell it to rotate
			_gearQueue.RemoveAt( 0 );

			if ( _gearQueue.Count > 0 )
			{
				_gearQueue[ 0 ].onFrontOfGearQueue();
			}
		}
	}
}
