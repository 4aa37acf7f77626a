namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Units for component type.
	/// </summary>
	public enum CompType
	{
        unknown     = 0,
        gpscard     = 1,
        controller  = 2,
        enclosure   = 3,
        db_heightmodel = 981073920,
        /// <summary>
        /// db_userapp and db_userappauto differ by 4; the values between them are not named.
        /// </summary>
        db_userapp     = 981073921,             /* usual OEM card user application database begin */
        db_userappauto = 981073925,             /* our OEM card user application database begin */
	}
}
