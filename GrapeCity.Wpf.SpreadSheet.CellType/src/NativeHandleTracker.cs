/*
 * Counts live native handles per registered category and forces a garbage collection when a
 * category's count passes an adaptive limit. RegisterCounter appends a HandleCounter and returns
 * its 1-based type number. Add and Remove look the counter up at index type - 1, and both return
 * the handle unchanged so a call can wrap creation or release.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security;
using System.Runtime.InteropServices;


internal static class NativeHandleTracker
{
	#region Public Methods

	static int s_capacity = 0;
	static object s_lock = new object();
	static HandleCounter[] s_references;

	internal static nint Add(nint handle, int type)
	{
		// type must be a value returned by RegisterCounter; this lookup does not take s_lock.
		s_references[type - 1].Add();
		return handle;
	}


	/// <summary>
	/// カウンタを NativeHandleTracker に登録する
	/// </summary>
	/// <param name="trackName"></param>
	/// <param name="gcRate"></param>
	/// <param name="initialThreshold"></param>
	/// <returns>登録したカウンタの種類番号</returns>
	internal static int RegisterCounter(string trackName, int gcRate, int initialThreshold)
	{
		lock (s_lock)
		{
			// Grows by ten slots: the first call allocates 10, and a full array is copied into one
			// 10 larger.
			if (s_capacity == 0 || s_capacity == s_references.Length)
			{
				HandleCounter[] infos = new HandleCounter[s_capacity + 10];

				//既存の内容をコピー
				if (s_references != null)
					Array.Copy(s_references, 0, infos, 0, s_capacity);

				s_references = infos;
			}
			s_references[s_capacity++] = new HandleCounter(trackName, gcRate, initialThreshold);
			// Returns the count after the increment, so the first counter is type 1 at index 0.
			return s_capacity;
		}
	}



	[SecurityCritical]
	internal static SafeHandle Add(SafeHandle handle, int type)
	{
		s_references[type - 1].Add();
		return handle;
	}


	/// <summary>
	/// 開放
	/// </summary>
	/// <param name="handle"></param>
	/// <param name="type"></param>
	/// <returns></returns>
	internal static nint Remove(nint handle, int type)
	{
		s_references[type - 1].Remove();
		return handle;
	}

	[SecurityCritical]
	internal static SafeHandle Remove(SafeHandle handle, int type)
	{
		s_references[type - 1].Remove();
		return handle;
	}

	#endregion

	#region HandleCounter

	class HandleCounter
	{
		internal readonly string name;
		private int _limit = 0;  // When to trigger the expensive GC
		private int _size = 0; // Inital threshold for cleanup
		private int _currentResourceUnits;
		private readonly int _gcRate;

		internal HandleCounter(string trackName, int gcRate, int initialThreshold)
		{
			name = trackName;
			_limit = initialThreshold;
			_size = initialThreshold;
			// Stored inverted: gcRate 20 gives _gcRate 80, and the sleep after a collection is
			// (100 - 80) / 4 = 5 ms.
			_gcRate = 100 - gcRate;
		}

		/// <summary>
		/// ハンドルの数を増やし、しきい値を超えたときは GC を実行する
		/// </summary>
		internal void Add()
		{
			bool collect = false;

			//ロック
			lock (this)
			{
				_currentResourceUnits++;
				collect = ShouldCollect();
				if (!collect)
					return;
			}
			//GC開始
			if (collect)
			{
				// Runs after the lock is released, so other threads are not held on this counter
				// during collection and sleep.
				GC.Collect();

				const int divid = 4;
				int timeout = (100 - _gcRate) / divid;

				Thread.Sleep(timeout);
			}
		}

		/// <summary>
		/// 比率（GC回数の調整） 
		/// </summary>
		internal bool ShouldCollect()
		{
			//リソースのしきい値を超えた時
			if (_currentResourceUnits > _limit)
			{
				// Raises the limit by _gcRate percent: with limit 100 and gcRate 20, a count of
				// 101 gives 101 + 8080 / 100 = 181.
				_limit = _currentResourceUnits + ((_currentResourceUnits * _gcRate) / 100);
				return true;
			}
			else //減少していく
			{
				// Steps back down: 18100 / 180 = 100, and since that is not below the initial
				// _size, the limit returns to 100 once an Add sees the count under 90.
				int newSize = (100 * _limit) / (100 + _gcRate);

				if (newSize >= _size)
				{
					//新しいしきい値の90%未満になった場合、しきい値を下げる
					if (_currentResourceUnits < (int)((float)newSize * 0.9f))
					{
						_limit = newSize;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// ハンドルの数を減らす
		/// </summary>
		internal void Remove()
		{
			lock (this)
			{
				_currentResourceUnits--;

				//負にならないようにする
				if (_currentResourceUnits < 0)
					_currentResourceUnits = 0;

			}
		}
	}
	#endregion


}
