/*
 * A slot array of reference items where removal only nulls a slot and queues its index for reuse,
 * so other items never move. SelectNext, SelectRemove and SelectReset walk the slots with a shared
 * cursor, which lets items be removed during a walk.
 */
using System;
using UnityEngine;
using System.Collections;

namespace System.Collections.Generic{
	public class FastList<T> where T : class
	{
		private int maximumCapacity = defaultCapacity;
		private const int defaultCapacity = 32;

		T[] list;
		int count = 0;
		/// <summary>
		/// Highest slot index handed out so far; -1 means nothing has been added since construction
		/// or Clear.
		/// </summary>
		int nextAvailable = -1;
		Queue<int> availableSlots;
		int position = -1;
		int selectCount;
		
		public FastList(){
			list = new T[defaultCapacity];
			availableSlots = new Queue<int>(defaultCapacity);
		}

		public FastList(int capacity){
			list = new T[capacity];
			maximumCapacity = capacity;
			availableSlots = new Queue<int>(capacity);
		}
		
		/// <summary>
		/// Freed slots are reused first, in the order they were freed, before the array grows.
		/// </summary>
		private int GetSlot(){
			if (availableSlots.Count > 0) return availableSlots.Dequeue();
            if (nextAvailable == maximumCapacity-1) {

                // Capacity doubles, e.g. 32 to 64, and a capacity of 0 restarts at 32.
                maximumCapacity = maximumCapacity == 0 ? defaultCapacity : maximumCapacity*2;
               Resize();
            }
			nextAvailable++;
			return nextAvailable;
		}

		/// <summary>
		/// Compares references rather than using Equals, and scans only up to the highest slot
		/// used.
		/// </summary>
		public int IndexOf(T item){
			int i = 0;
			for(; i <= nextAvailable; i++){
				if(object.ReferenceEquals(list[i], item)) return i;
			}
			return -1;
		}

		public void RemoveAt(int index){
			list[index] = null;
			availableSlots.Enqueue(index);
			count--;
		}

		public void Add(T item){
            try {
                int slot = GetSlot();
                list[slot] = item;
            }
            catch(Exception e) {
                UnityEngine.Debug.LogError(e.Message);
            }
			count++;
		}

		public void Clear(){
			Array.Clear(list, 0, list.Length);
			availableSlots.Clear();
			nextAvailable = -1;
			position = -1;
			count = 0;
		}

		public int Count{
			get { return count; }
		}

		/// <summary>
		/// The end of the walk is fixed when it starts, so items added later into new slots are
		/// skipped until the next walk. On reaching the end it resets the cursor and returns false.
		/// </summary>
		public bool SelectNext(out T item){
			item = null;
			if (position == -1){
				selectCount = nextAvailable + 1;
			}
			do{
				position++;
				if (position >= selectCount){
					position = -1;
					return false;
				}
			}
			while(list[position] == null);
			item = list[position];
			return true;
		}
		
		/// <summary>
		/// Removes the item SelectNext last returned; the slot is only nulled, so the walk
		/// continues where it was.
		/// </summary>
		public void SelectRemove(){
			RemoveAt(position);
		}
		
		public void SelectReset(){
			position = -1;
		}

        private void Resize() {
            Array.Resize(ref list, maximumCapacity);
        }
	}
}
