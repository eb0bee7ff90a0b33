/*
 * Declares contracts for detector sub-pages, which hold a Detector, enter and exit through
 * bool-returning calls and raise text messages, and for progress-bar background tasks.
 */
using System;

namespace iDetector
{
	public delegate void SubPageMessageHandler(string info);

	public interface IDetSubPage
	{
		Detector Instance { get; set; }

		bool bHandled { get; set; }

		void OnClose();

		bool Exit();

		bool Enter();

		event SubPageMessageHandler MessageNotifyProxy;
	}

	public interface IProgress
	{
		/// <summary>
		/// 启动进度条，执行后台任务
		/// </summary>
		int RunTask();

		/// <summary>
		/// 停止进度条,终止后台任务
		/// </summary>
		void StopTask();

		/// <summary>
		/// 进度条和任务是否正在执行
		/// </summary>
		bool IsTaskRunning { get; set; }
	}
}
