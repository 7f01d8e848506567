/*
 * Routes gesture and finger events to registered handlers in priority order and tracks which
 * handler currently owns a gesture or finger. Each FireEvent first offers the event to the
 * existing owner, releasing ownership when that owner declines it or the gesture or finger ends.
 * It then offers the event to handlers in ascending priority until one returns KeepOwnership.
 * Gesture ownership also claims the gesture's fingers, so later gestures on those fingers reach
 * only handlers registered with the same owner object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HandlerResult = FingerGestures.HandlerResult;
using Finger = FingerGestures.Finger;
using GestureEventHandler = FingerGestures.GestureEventHandler;
using FingerEventHandler = FingerGestures.FingerEventHandler;


public class FingerGesturesExtension
{
	public FingerGesturesExtension() {
	}

	public void AddGestureEventHandler(FingerGestures.GestureEventHandler handler, UnityEngine.Object owner, int handlerPriority) {
		m_gestureHandlers.Add(new PrioritisedGestureEventHandler( handler, owner, handlerPriority ));
		// Re-sorting after each add keeps lower m_priority values first, and those handlers are
		// offered events before the rest.
		m_gestureHandlers.Sort(delegate(PrioritisedGestureEventHandler x, PrioritisedGestureEventHandler y)
		{
			return (x.m_priority < y.m_priority) ? -1 : 1;
		});
	}
	
	public void RemoveGestureEventHandler(FingerGestures.GestureEventHandler handler, UnityEngine.Object owner) {
		// Removes every registration matching both delegate and owner. Entries already in the
		// ownership maps are left as they are.
		m_gestureHandlers.RemoveAll(x => x.m_handler == handler && x.m_ownerObject == owner);
	}

	public void AddFingerEventHandler(FingerGestures.FingerEventHandler handler, UnityEngine.Object owner, int handlerPriority) {
		m_fingerHandlers.Add(new PrioritisedFingerEventHandler( handler, owner, handlerPriority ));
        m_fingerHandlers.Sort(delegate(PrioritisedFingerEventHandler x, PrioritisedFingerEventHandler y)
        {
            return (x.m_priority < y.m_priority) ? -1 : 1;
        });
	}
	
	public void RemoveFingerEventHandler(FingerGestures.FingerEventHandler handler, UnityEngine.Object owner) {
		m_fingerHandlers.RemoveAll(x => x.m_handler == handler && x.m_ownerObject == owner);
	}
    
	public bool FireEvent(Gesture gesture) {
		// check gesture owners
		PrioritisedGestureEventHandler owner;
		// The handler that kept this gesture earlier is asked first, with the second argument true
		// to mark it as the current owner.
		if( m_gestureOwners.TryGetValue( gesture, out owner ) ) {
			HandlerResult result = owner.m_handler(gesture, true);

			ContinuousGesture cg = gesture as ContinuousGesture;
			// Ownership ends when the owner no longer returns KeepOwnership or a continuous
			// gesture reaches Ended, and its fingers are freed along with it.
			if( result != HandlerResult.KeepOwnership || ( cg != null && cg.Phase == ContinuousGesturePhase.Ended ) ) {
				m_gestureOwners.Remove( gesture );

				// remove finger ownership sequentially
				foreach( Finger finger in gesture.Fingers )
					m_fingerOwners.Remove( finger );
			}

			// An owner that returns KeepOwnership consumes the event, even on Ended. Any other
			// result falls through so another handler may take the gesture.
			if( result == HandlerResult.KeepOwnership )
				return true;
		}
	
		// first, look for the current object owning the gesture's fingers
		UnityEngine.Object currentOwner = null;
		bool multipleOwners = false;
		// Finds the single owner object across the gesture's fingers and ignores unowned ones. For
		// example, finger A owned by X with B unowned gives X, while A owned by X and B owned by Y
		// sets multipleOwners.
		foreach( Finger finger in gesture.Fingers ) {
			FingerOwner ownerEntry;
			if( m_fingerOwners.TryGetValue( finger, out ownerEntry ) ) {
				if( currentOwner != null && currentOwner != ownerEntry.m_ownerObject ) {
					multipleOwners = true;
					break;
				}

				currentOwner = ownerEntry.m_ownerObject;
			}
		}
		
		if( multipleOwners ) {
			// gesture fingers are owned by multiple objects: prevent anyone from receiving the gesture
			return false;
		}
					
		// check gesture event handlers
		foreach( PrioritisedGestureEventHandler handler in m_gestureHandlers ) {
			// only the current owner of the fingers may receive the gesture
			if( currentOwner != null && handler.m_ownerObject != currentOwner )
				continue;

			HandlerResult result = handler.m_handler(gesture, false);
			
			// The first handler returning KeepOwnership stops dispatch. Only a continuous gesture
			// that has not Ended is recorded as owned, so a discrete gesture is consumed without
			// leaving ownership behind.
			if( result == HandlerResult.KeepOwnership ) {
				ContinuousGesture cg = gesture as ContinuousGesture;
				if( cg != null && cg.Phase != ContinuousGesturePhase.Ended ) {
					m_gestureOwners.Add( gesture, handler );

					// Fingers that already have an owner, such as a finger event handler, keep
					// that owner.
					foreach( Finger finger in gesture.Fingers )
						if( !m_fingerOwners.ContainsKey( finger ) )
							m_fingerOwners.Add( finger, handler );
				}


				return true;
			}
		}
		
		return false;
	}

	public bool FireEvent(FingerEvent eventData) {
		// first, check the current finger owners and see what they say
		FingerOwner ownerEntry;
		if( m_fingerOwners.TryGetValue( eventData.Finger, out ownerEntry ) ) {
			PrioritisedFingerEventHandler currentOwner = ownerEntry as PrioritisedFingerEventHandler;
			// A finger held by a gesture handler swallows the finger event without calling any
			// handler.
			if( currentOwner == null )
				return true;

			HandlerResult result = currentOwner.m_handler( eventData, true );

			// A FingerUpEvent always releases the finger, even when the owner asks to keep it.
			if( result != HandlerResult.KeepOwnership || ( eventData is FingerUpEvent ) ) {
				m_fingerOwners.Remove( eventData.Finger );
			}

			if( result == HandlerResult.KeepOwnership )
				return true;
		}
        		
		// then check the finger event handlers
		foreach( PrioritisedFingerEventHandler handler in m_fingerHandlers ) {
			
			HandlerResult result = handler.m_handler( eventData, false );
			
			if( result == HandlerResult.KeepOwnership ) {
				// A finger-up is consumed but not recorded, because the finger is being released.
				if( !( eventData is FingerUpEvent ) ) {
					m_fingerOwners.Add( eventData.Finger, handler );
				}

				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// This shared base lets a single map hold both gesture and finger handlers as finger owners.
	/// </summary>
	private class FingerOwner {
		public UnityEngine.Object m_ownerObject;
	}

	private class PrioritisedGestureEventHandler : FingerOwner {
		public FingerGestures.GestureEventHandler m_handler;
		public int m_priority;
		
		public PrioritisedGestureEventHandler( FingerGestures.GestureEventHandler handler, UnityEngine.Object owner, int priority ) {
			m_handler = handler;
			m_priority = priority;
			m_ownerObject = owner;
		}
	}

	private class PrioritisedFingerEventHandler : FingerOwner {
		public FingerGestures.FingerEventHandler m_handler;
		public int m_priority;
		
		public PrioritisedFingerEventHandler( FingerGestures.FingerEventHandler handler, UnityEngine.Object owner, int priority ) {
			m_handler = handler;
			m_priority = priority;
			m_ownerObject = owner;
		}
	}

	private List<PrioritisedGestureEventHandler> m_gestureHandlers = new List<PrioritisedGestureEventHandler>();
	private List<PrioritisedFingerEventHandler> m_fingerHandlers = new List<PrioritisedFingerEventHandler>();

	private Dictionary<Gesture, PrioritisedGestureEventHandler> m_gestureOwners = new Dictionary<Gesture, PrioritisedGestureEventHandler>();
	/// <summary>
	/// Shared by both FireEvent overloads; values may be either handler subclass.
	/// </summary>
	private Dictionary<FingerGestures.Finger, FingerOwner> m_fingerOwners = new Dictionary<FingerGestures.Finger, FingerOwner>();
}
