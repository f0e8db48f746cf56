using System;
using System.Collections;

namespace solnovik {

	class WStack<T>{
		private T[] rack;			// container
		
		public WStack():this(32){}	// default constructor

		/***************************************************************************/
		
		public WStack(int userSize){
			// Field initializers run before this body, so a negative size keeps 32. A size of 0
			// leaves the stack full from the start, and every push is dropped.
			size = userSize >= 0 ? userSize : size;
			rack = new T[size];
		}

		private object emptyValue = -1;		// returned by pop when the stack is empty
		/// <summary>
		/// This is the index of the topmost item, -1 when empty, so getIndex returns the count
		/// minus one.
		/// </summary>
		private int top = -1;
		private int size = 32;			// max container size;
		
		public void push(T item){
			if(!isFull()){
				rack[top = top + 1] = item;
			}
			else{
				Console.WriteLine("Error: Stack is full");
			}
		}
		
		public T pop(){
			if(!isEmpty()){
				return rack[top--];
			}
			else{
				// Only T = int or object gets -1 back; any other T gets its default value.
				return emptyValue is T ? (T)emptyValue : default(T);
			}
		}
		
		public bool isFull(){
			if (top < (size - 1)) return false;
			else return true;
		}
		
		public bool isEmpty(){
			if (top < 0) return true;
			else return false;
		}
	
		public void clear(){
			top = -1;
		}
		
		public int getIndex(){
			return top;
		}
	}
	
}
