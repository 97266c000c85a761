/*
 * A WPF user control that keeps an observable collection of ready drives, bound to a list box and
 * sorted by DriveLetter. The listing methods all start by enumerating drives. Most check IsReady
 * on background tasks under a time limit and gather the ready drives into a temporary list. Each
 * then reconciles that list with the shown collection, removing entries no longer present and
 * adding new ones. An isListing flag turns away reentrant calls. DriveAdd and DriveRemove change
 * single entries by drive letter, and LB_Initialized runs ListDrives once the list box is
 * initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Data;
using Alphaleonis.Win32.Filesystem;
using Melratra.Properties;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Image = System.Drawing.Image;
using System.Collections.Concurrent;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Melratra
{
	public partial class DrivesUserControl : UserControl
	{
		/// <summary>
		/// Bound as the list box's items source in the constructor; its default view sorts by
		/// DriveLetter, so the order of Add calls does not affect what is displayed.
		/// </summary>
		public ObservableCollection<DriveData> DriveCollection;
		/// <summary>
		/// Reentry guard shared by the listing methods that check it: set on entry, cleared at the
		/// end, and a call made while it is true returns at once.
		/// </summary>
		private bool isListing=false;
		/// <summary>
		/// Running count of drive probes interrupted by a timeout abort, kept across calls and used
		/// to decide when the card-reader notification is shown.
		/// </summary>
		private int totalAbortedThreads = 0;
		public DrivesUserControl()
		{
			DriveCollection = new ObservableCollection<DriveData>();
			
			InitializeComponent();
			
			LB.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = DriveCollection });
			var dv = CollectionViewSource.GetDefaultView(DriveCollection);
			// DeferRefresh holds back the view refresh until disposal, so adding the sort costs a
			// single refresh.
			using (dv.DeferRefresh())
				dv.SortDescriptions.Add(new SortDescription("DriveLetter", ListSortDirection.Ascending));
		}

		public void ListDrivesHANGING()
		{
			
			if (isListing) return;
			isListing = true;
			List<DriveData> driveList = new List<DriveData>();
			var drives = Alphaleonis.Win32.Filesystem.DriveInfo.EnumerateDrives(true, false);
			Task[] tasks = new Task[drives.Count()];
			int k = 0;

			try {
				foreach (var drive in drives) {
					try {
						Exception ex = null;
				var cts = new CancellationTokenSource();
						tasks[k] = Task.Factory.StartNew(() => {
							try {
								// Registering Thread.CurrentThread.Abort ties cancellation to
								// aborting the pool thread running this probe, so a drive stuck
								// inside IsReady can be interrupted by cts.Cancel.
								using (cts.Token.Register(Thread.CurrentThread.Abort))
								{
								if (drive.IsReady) driveList.Add(new DriveData(drive));
								}
						} catch (Exception exx)
							{
							if (!(exx is ThreadAbortException)) ex = exx;
						}
						}, cts.Token);
						// Waits up to 300 ms for this drive before moving on; on timeout the token
						// is cancelled, which fires the abort registered inside the task.
						var success = tasks[k].Wait(300);
						if (ex != null) throw ex;
						if (!success)
						{
							cts.Cancel();
						}

					} catch {}
					k++;
				}
				try {
					Task.WaitAll(tasks);
				} catch (Exception ae){
				}
				
			} catch {}

			//close the drives we no longer see
			foreach( DriveData d in DriveCollection.ToList())
			{
				if (!driveList.Contains(d)) DriveCollection.Remove(d);
			}
			//open new drives
			//avoid already open error
			while(driveList.Count > 0)
			{
				// Each pass either drops the head of driveList when it is already shown or adds
				// it, so the following pass finds it and drops it. Example: driveList [C, E] with
				// collection [C] gives C dropped, E added, E dropped, then the loop ends.
				if (DriveCollection.Contains(driveList[0]))
				{
					driveList.RemoveAt(0);
				}else
				{
					DriveCollection.Add(driveList[0]);
				}
			}
			isListing = false;


		}
		public void ListDrivesold2()
		{
			if (isListing) return;
			isListing = true;
			
			List<DriveData> driveList = new List<DriveData>();
			var drives = Alphaleonis.Win32.Filesystem.DriveInfo.EnumerateDrives(false, false);
			CancellationTokenSource cts = new CancellationTokenSource();
			ParallelOptions po = new ParallelOptions()
			{
				CancellationToken = cts.Token
			};
			int tm = 300;
			try {	
					// One-shot timer (period -1) cancels the token after 300 ms; Parallel.ForEach
					// then stops starting new drives and throws OperationCanceledException, caught
					// below.
					using (System.Threading.Timer cancelCheck = new System.Threading.Timer((s) => cts.Cancel(), null, tm, -1))
					{
						Parallel.ForEach(drives, new ParallelOptions { CancellationToken = cts.Token }, item =>
						{
							if (item.IsReady) driveList.Add(new DriveData(item));
						});
					}

			} catch (OperationCanceledException e)
			{
				Console.WriteLine(e.Message);
			}
			finally{ cts.Dispose(); }


			//close the drives we no longer see
			foreach( DriveData d in DriveCollection.ToList())
			{
				if (!driveList.Contains(d)) DriveCollection.Remove(d);
			}
			//open new drives
			//avoid already open error
			while(driveList.Count > 0)
			{
				if (DriveCollection.Contains(driveList[0]))
				{
					driveList.RemoveAt(0);
				}else
				{
					DriveCollection.Add(driveList[0]);
				}
			}
			isListing = false;
		}

		/// <summary>
		/// Runs synchronously despite async: it clears and refills the collection on the caller's
		/// thread, with no timeout around IsReady.
		/// </summary>
		public async void ListDrivesUIBAD()
		{
			DriveCollection.Clear();

			foreach (var item in Alphaleonis.Win32.Filesystem.DriveInfo.GetDrives())
			{
				if (item.IsReady) DriveCollection.Add(new DriveData(item));
			}
		}
		public void ListDrivesV2()
		{

			if (isListing) return;
			isListing = true;
			List<DriveData> driveList = new List<DriveData>();
			int tm = 300;
			var drives = Alphaleonis.Win32.Filesystem.DriveInfo.EnumerateDrives(true, false);
			try { 
				try{
					Exception ex = null;
					CancellationTokenSource cts = new CancellationTokenSource();

					Task backgroud = Task.Factory.StartNew(() =>
					{
						try
						{
							using (cts.Token.Register(Thread.CurrentThread.Abort))
							{
								Parallel.ForEach(drives, new ParallelOptions() { }, item =>
								{
									
									if (item.IsReady) driveList.Add(new DriveData(item));
								});
							}
						}
						catch (Exception exx)
						{
							// ResetAbort lets the pool thread carry on after the abort; each abort
							// adds one to totalAbortedThreads.
							if (exx is ThreadAbortException) { Thread.ResetAbort(); totalAbortedThreads++; } else ex = exx;
						}
					}, cts.Token);
					// The whole parallel enumeration gets a single 500 ms budget.
					var success = backgroud.Wait(500);   //after 0.5 second
					if (ex != null) throw ex;
					if (!success)
					{
						cts.Cancel();
					}
				}catch (Exception e)
				{

				}
				
			}
			catch{ }

				//close the drives we no longer see
				foreach (DriveData d in DriveCollection.ToList())
				{
				try {
					if (!driveList.Contains(d)) DriveCollection.Remove(d);
				}catch
				{

				}

				}
				//open new drives
				
				//avoid already open error
				while (driveList.Count > 0)
				{
				try
				{
					if (DriveCollection.Contains(driveList[0]))
					{
						driveList.RemoveAt(0);
					}
					else
					{
						DriveCollection.Add(driveList[0]);
					}
				}catch
				{

				}
			}
				isListing = false;
			// Reads the running count, so the message appears on any call that ends with the count
			// at 1 or 5. After 5 it is reset to 1, so the count reaches 5 again after four more
			// aborts.
			if ((totalAbortedThreads == 1 || totalAbortedThreads == 5) && Settings.Default.CardReaderNotification) MyEventAggregator.TwoMessages(false, "", "Faulty drive slowing down Windows. Bad card reader? See Help>Performance");
			if (totalAbortedThreads == 5) totalAbortedThreads = 1;

		}

		public void ListDrives()
		{

			if (isListing) return;
			isListing = true;
			List<DriveData> driveList = new List<DriveData>();
			// Serializes the Add calls made by the concurrent probe tasks on driveList.
			object listLock =new object();
			// Maps each drive root to the time from start1 until its IsReady returned true; it
			// stays at zero for drives that were not ready or never finished.
			ConcurrentDictionary<string, TimeSpan> dict = new ConcurrentDictionary<string, TimeSpan>();
			var drives = Alphaleonis.Win32.Filesystem.DriveInfo.GetDrives();
			Task[] tasks = new Task[drives.Count()];
			int k = 0;
			try
			{
				var start1 = System.DateTime.Now;
				Exception ex = null;
				CancellationTokenSource cts = new CancellationTokenSource();
				foreach (var drive in drives)
				{
					tasks[k] = Task.Factory.StartNew(() =>
					{
						try
						{
							using (cts.Token.Register(Thread.CurrentThread.Abort))
							{
								// Seeds a zero entry first, so a drive whose probe is aborted
								// still has a key.
								dict.TryAdd(drive.RootDirectory.ToString() ,TimeSpan.Zero);
								if (drive.IsReady)
								{
									lock (listLock)
									{
										driveList.Add(new DriveData(drive));
									}
									dict[drive.RootDirectory.ToString()] = (System.DateTime.Now - start1);
								}
							}
						}
						catch (Exception exx)
						{
							if (exx is ThreadAbortException)
							{ Thread.ResetAbort(); totalAbortedThreads++; }
							else ex = exx;
						}
					}, cts.Token);
					k++;
				}
				// Every probe shares one cts and a one-second total limit; if any task is still
				// running then, Cancel aborts the remaining probe threads through their
				// registrations.
				var success = Task.WaitAll(tasks, 1000);
				if (!success) cts.Cancel();
			}
			catch (Exception qw)
			{
			}


							// DriveAdd and DriveRemove take the same lock, so this reconciliation
							// does not interleave with them.
							lock (DriveCollection)
		{
							//close the drives we no longer see
							foreach (DriveData d in DriveCollection.ToList())
							{
								try {
									if (!driveList.Contains(d)) DriveCollection.Remove(d);
								}catch
								{

								}
								
							}
							//open new drives
							//avoid already open error
							while (driveList.Count > 0)
							{
				try {
									if (DriveCollection.Contains(driveList[0]))
									{
										driveList.RemoveAt(0);
									}
									else
									{
										DriveCollection.Add(driveList[0]);
									}
								}catch
								{

								}
							}
		}

			isListing = false;

			// Message on any call ending with the count at 1 or 8; resetting to 2 means the next
			// one comes after six more aborts (2 to 8), without repeating the count-1 message.
			if ((totalAbortedThreads == 1 || totalAbortedThreads == 8) && Settings.Default.CardReaderNotification) MyEventAggregator.TwoMessages(false, "", "Faulty drive slowing down Windows. Bad card reader? See Help>Performance");
			if (totalAbortedThreads == 8) totalAbortedThreads = 2;
		}
		public void ListDrivesEEE()
		{

			if (isListing) return;
			isListing = true;
			List<DriveData> driveList = new List<DriveData>();
			var drives = Alphaleonis.Win32.Filesystem.DriveInfo.EnumerateDrives(true, false);
			Task[] tasks = new Task[drives.Count()];
			int k = 0;
			try
			{
				foreach (var drive in drives)
				{
					try
					{
						Exception ex = null;
						var cts = new CancellationTokenSource();
						tasks[k] = Task.Factory.StartNew(() => {
							try
							{
								if (drive.IsReady) driveList.Add(new DriveData(drive));
							}
							catch (Exception exx)
							{
								if (!(exx is ThreadAbortException)) ex = exx;
							}
						}, cts.Token);
						// Each drive gets 20 ms, then the group gets another 10 ms; no abort is
						// registered here, so unfinished probes are simply not waited for.
						var success = tasks[k].Wait(20);
					}
					catch { }
					k++;
				}
				Task.WaitAll(tasks, 10);

			}
			catch { }

			//close the drives we no longer see
			foreach (DriveData d in DriveCollection.ToList())
			{
				if (!driveList.Contains(d)) DriveCollection.Remove(d);
			}
			//open new drives
			//avoid already open error
			while (driveList.Count > 0)
			{
				if (DriveCollection.Contains(driveList[0]))
				{
					driveList.RemoveAt(0);
				}
				else
				{
					DriveCollection.Add(driveList[0]);
				}
			}
			isListing = false;


		}

		/// <summary>
		/// Takes the first character as the letter, e.g. "e:\\data" gives "e:\\". It returns
		/// without adding when an entry with that letter exists, compared case-insensitively, and
		/// it discards any exception.
		/// </summary>
		public void DriveAdd(string drive)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(drive))
					return;
				
				var l = drive.Substring(0, 1);

				var d = new DriveInfo(l + ":\\");

				lock (DriveCollection)
				{
					//avoid already open error
					foreach (var dd in DriveCollection)
						if (dd.DriveLetter.Substring(0, 1).Equals(l, StringComparison.InvariantCultureIgnoreCase))
							return;

					DriveCollection.Add(new DriveData(d));
				}
			}
			catch { }
		}
		/// <summary>
		/// Removes every entry whose DriveLetter starts with the same letter, compared
		/// case-insensitively.
		/// </summary>
		public void DriveRemove(string drive)
		{
			if (string.IsNullOrWhiteSpace(drive))
				return;

			var l = drive.Substring(0, 1);

			lock (DriveCollection)
			{
				// i advances only when nothing was removed, because a removal shifts the next
				// entry down into index i.
				for (var i = 0; i < DriveCollection.Count;)
				{
					var d = DriveCollection[i];
					try
					{
						if (d.DriveLetter.Substring(0, 1).Equals(l, StringComparison.InvariantCultureIgnoreCase))
							DriveCollection.Remove(d);
						else
							i++;
					}
					catch
					{
						// An entry whose DriveLetter cannot be read or sliced is removed as well,
						// which also keeps the loop moving.
						DriveCollection.Remove(d);
					}
				}
			}
		}

	

		/// <summary>
		/// Fills the list once the list box has been initialized.
		/// </summary>
		private void LB_Initialized(object sender, EventArgs e)
		{
			ListDrives();
		}
	}
}
