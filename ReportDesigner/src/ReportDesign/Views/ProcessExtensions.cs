/*
 * Adds a Process extension that returns the parent process ID by calling NtQueryInformationProcess
 * with the basic-information class. A nonzero status is thrown as a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ReportDesign.Views
{
	internal static class ProcessExtensions
	{
		/// <summary>
		/// Sequential layout keeps the field order and size as written, and the size passed to the
		/// native call is taken from this struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct PROCESS_BASIC_INFORMATION
		{
			internal int ExitStatus;
			internal IntPtr PebBaseAddress;
			internal IntPtr AffinityMask;
			internal int BasePriority;
			internal IntPtr UniqueProcessId;
			internal IntPtr InheritedFromUniqueProcessId;
		}
		[DllImport("ntdll.dll", PreserveSig = true)]
		private static extern int NtQueryInformationProcess(
			IntPtr processHandle,
			int processInformationClass,
			ref PROCESS_BASIC_INFORMATION processInformation,
			int processInformationLength,
			out int returnLength);

		private static int GetParentProcessIdInternal(IntPtr handle)
		{
			PROCESS_BASIC_INFORMATION basicInformation = new();
			int status = NtQueryInformationProcess(
				handle,
				0, // 0 = ProcessBasicInformation
				ref basicInformation,
				Marshal.SizeOf(basicInformation),
				out _);
			if (status != 0)
				throw new Win32Exception(status);

			// The parent ID is read from InheritedFromUniqueProcessId, and ToInt32 narrows this
			// pointer-sized value to an int.
			return basicInformation.InheritedFromUniqueProcessId.ToInt32();
		}
		public static int GetParentProcessId(this Process process)
		{
			// A null process throws ArgumentNullException before Handle is read.
			return process == null!
				? throw new ArgumentNullException(nameof(process))
				: GetParentProcessIdInternal(process.Handle);
		}
	}
}
