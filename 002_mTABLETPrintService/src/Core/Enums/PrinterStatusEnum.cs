/*
 * Printer states numbered upward from 1 in declaration order, so Other is 1, Running 3 and
 * Quiesced 21.
 */
namespace mTABLET_Print_Service.Core.Enums {
	public enum PrinterStatusEnum {
		Other = 1, Unknown, Running, Warning, InTest, NotApplicable, PowerOff,
		OffLine, OffDuty, Degraded, NotInstalled, InstallError, PowerSaveUnknown,
		PowerSaveLowPowerMode, PowerSaveStandby, PowerCycle, PowerSaveWarning,
		Paused, NotReady, NotConfigured, Quiesced
	}


}
