/*
 * Declares the XML-RPC calls as an XML-RPC.NET proxy interface. Each method's attribute gives the
 * remote method name, and the library builds the proxy that sends the call and converts the reply.
 * Most calls return an int, while the path-recording stop and path-list calls return structs.
 */
using System;
using CookComputing.XmlRpc;

namespace SOLSALOR.XMLRPC
{
    /// <summary>
    /// XML-RPC.NET matches struct fields to the reply's members by name, so these field names must
    /// stay as the remote side sends them.
    /// </summary>
    public struct XMLRPCResponsePathRecordStop
    {
        public bool anyRecorded;
        public double[] startPose;
    }

    /// <summary>
    /// These field names must also match the member names in the reply.
    /// </summary>
    public struct XMLRPCResponsePathGetList
    {
        public int[] path_ids;
        public double[][] first_points;
    }

    public interface IXmlRpcFunctions : IXmlRpcProxy
    {
        [XmlRpcMethod("cb_robot_configuration")]
        int RobotConfiguration(double maxRotSpeed, double maxTransSpeed, int sensorCycle, int robotCycle, double maxTransAcc, double maxRotAcc);

        [XmlRpcMethod("cb_tcp")]
        int TCPConfig(double[] offset);

        [XmlRpcMethod("ft_bias")]
        int Bias(bool enable);

        [XmlRpcMethod("ft_ftcontrol")]
        int FTControl(double[] ftValues, bool[] ftSelect, int frameID, double[] frame, double[] gainP, double[] gainI, double[] gainD);

        [XmlRpcMethod("ft_ftcontrol_stop")]
        int FTControlStop();

        [XmlRpcMethod("ft_handguide")]
        int Handguide(bool[] axes, double thresholdF, double thresholdT, double saturationV, double saturationW, double[] gainP, double[] gainI, double[] gainD);

        [XmlRpcMethod("cb_set_secondary_ip")]
        int SetSecondaryIP(String ip, String netmask);

        /// <summary>
        /// Wait is the only call here that takes a timeout value.
        /// </summary>
        [XmlRpcMethod("cb_wait")]
        int Wait(int timeout);

        [XmlRpcMethod("cb_move_init")]
        int MoveInit(double speed, double acceleration, int frameID, double[] frame);

        [XmlRpcMethod("cb_move_path")]
        int MoveAddPath(int pathid);

        [XmlRpcMethod("cb_move")]
        int MoveStart();

        [XmlRpcMethod("cb_move_stop")]
        int MoveStop();

        [XmlRpcMethod("cb_path_record_start")]
        int PathRecordStart();

        [XmlRpcMethod("cb_path_record_stop")]
        XMLRPCResponsePathRecordStop PathRecordStop();

        [XmlRpcMethod("cb_path_record_store")]
        int PathRecordStore();

        [XmlRpcMethod("cb_path_delete")]
        int PathDelete(int pathID);

        [XmlRpcMethod("cb_path_get_list")]
        XMLRPCResponsePathGetList PathGetList();

        [XmlRpcMethod("ft_sensor_filter")]
        int SensorFilter(int filter);

        [XmlRpcMethod("ft_limit_stop")]
        int LimitStop();

        [XmlRpcMethod("ft_limit")]
        int Limit(double[] limits, bool[] abs, bool[] select, double vMin, int frameID, double[] frame);
    }
}
