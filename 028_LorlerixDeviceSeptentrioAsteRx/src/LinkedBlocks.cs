// PVTSatCartesian, SatVisibility, BaseVectorCart and SatInfoBase are compiled from 026's folder and
// declare its namespace; these names join them to this driver's Message, enums and ISeptentrioInfo.
global using Lorlerix.Device.SeptentrioAsteRx;
global using Lorlerix.Device.VeltaVel;
global using IWelterexInfo = Lorlerix.Device.SeptentrioAsteRx.ISeptentrioInfo;
global using INovatelInfo = Lorlerix.Device.SeptentrioAsteRx.ISeptentrioInfo;
