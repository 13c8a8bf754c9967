using System;
using System.Threading;
using System.Timers;

namespace Renvetra
{
    class waiting
    {
        WavePort myLan = null;
        public Boolean bAbort = false;
        
        public waiting(WavePort obj)
        {
            myLan = obj;
        }

        /// <summary>
        /// Polls for alarms every 150 ms until bAbort is set. The link is taken around each wait
        /// and released even when WaitForAlarm throws.
        /// </summary>
        public void WatchLink()
        {
            string saddr = null;
            string sdata = null;
            object received = null;
            while (!(bAbort))
            {
                Thread.Sleep(150);
                saddr = null;
                sdata = null;
                received = null;
                myLan.GetLink();
                try
                {
                    received = myLan.WaitForAlarm(ref saddr, ref sdata, 100);
                }
                catch (MissingMethodException e)
                {
                    System.Console.WriteLine(e);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e);
                }
                myLan.ReleaseLink();
                if (received != null)
                {
                    try
                    {
                        //--- on verifie si received est une Alarme Transparente ---
                        if (!(received.GetType().Equals(typeof(System.Boolean))))
                        {
                            myLan.FireSDPEvent((SDPEvent)received);
                        }
                        else
                        {
                            Boolean bOk = (Boolean)received;
                            // Only 12-character addresses are dispatched. Characters 2 and 3 give
                            // the device type, lowercased to match "3a", "1e" and "0e".
                            if (bOk && saddr != null && saddr.Length == 12)
                            {
                                string stype = saddr.Substring(2, 2).ToLower();
                                //--- on determine le type de device ---
                                //--- waveLogBook, Waveflow, WaveTank, WaveI/O, ....
                                if (stype.Equals("16") || stype.Equals("34")
                                    || stype.Equals("05") || stype.Equals("30")
                                    || stype.Equals("60"))
                                    FireWaveFlow(saddr, sdata, stype);
                                else if (stype.Equals("19") || stype.Equals("29")
                                    || stype.Equals("28") || stype.Equals("33")
                                    || stype.Equals("06"))
                                    FireWaveTherm(saddr, sdata, stype);
                                else if (stype.Equals("23") || stype.Equals("22") || stype.Equals("36"))
                                    FireWaveSens(saddr, sdata, stype);
                                else if (stype.Equals("3a"))
                                    FireWaveTank(saddr, sdata, stype);
                                else if (stype.Equals("1e"))
                                    FireWaveLog(saddr, sdata, stype);
                                else if (stype.Equals("15"))
                                    FireWaveTalk(saddr, sdata, stype);
                                else if (stype.Equals("24") || stype.Equals("0e") || stype.Equals("32"))
                                    FireWaveCell(saddr, sdata, stype);
                                else if (stype.Equals("1c"))
                                {
                                    FireWaveHub(saddr, sdata, stype);
                                }
                                else
                                    FireWavePort(saddr, sdata, stype);
                            }
                        }
                    }
                    catch
                    {;}
                }
            }
        }

        #region EventArgs from wave

        internal RenvetraEvent FireWavePort(String address, String strData, String strType)
        {
            string strTime = null;
            DateTime adt = DateTime.Now;
            short asdow = (short)adt.DayOfWeek;

            return myLan.SendAlarm(address, strTime, adt, asdow, strData, strType, "AlarmWavePort");
        }

        internal RenvetraEvent FireWaveFlow(String address, String strData, String strType)
        {
            string strTime = null;
            short asdow = 0;
            Boolean success = false;
            DateTime adt = DateTime.Now;

            //--- on recupère la date de l'alarme ---
            if (strData.Length >= 16)
            {
                string sdt = strData.Substring(4, 12);
                success = myLan.decodeDate(sdt, ref adt, ref asdow);
                if(!success)
                    return null;
            }
            //--- on recupère les angles de la décision ---
            string sbits = strData.Substring(2, 2);
            Int16 wBits = Convert.ToInt16(sbits, 16);
            sbits = Convert.ToString(wBits, 10);
            if (sbits.Length < 2)
                sbits = "0" + sbits;

            //-- on teste si la direction est positive ou negative --
            short iDir = (short)(wBits & (0x3));
            string sPrefix = null;
            if (iDir == 0)
            {
                sPrefix = "C,";
            }
            else if (3 == iDir)
            {
                sPrefix = "D,";
            }
            else if (2 == iDir)
            {
                sPrefix = "B,";
            }
            else
                sPrefix = "A,";
            //--- on deplace le pointeur en debut de deciseconde pour les WaveFlow ---
            if (strData.Length > 16)
            {
                // The 4 hex characters after the date are turned to decimal, so "0A0B" gives 2571,
                // and "C," becomes "C,2571".
                strTime = strData.Substring(16, 4);
                Int32 swTime = Convert.ToInt32(strTime, 16);

                strTime = Convert.ToString(swTime, 10);
                strTime = sPrefix + strTime;
            }
            else
                strTime = sPrefix + strTime;

            return myLan.SendAlarm(address, sbits, adt, asdow, strTime, strType, "AlarmWaveFlow");
        }

        internal RenvetraEvent FireWaveTherm(String address, String strData, String strType)
        {
            // The date is taken before the length check, so data shorter than 16 characters throws
            // here.
            string sDate = strData.Substring(4, 12);
            DateTime adt = DateTime.Now;
            short asdow = 0;

            bool ret = myLan.decodeDate(sDate, ref adt, ref asdow);

            //--- on génère la chaine temps pour les bits de controle ---
            string strTime = null;
            if (strData.Length > 16)													// Datas 
            {
                strTime = strData.Substring(16, strData.Length - 16);				// extract 1st char of data (bit field)
                Int16 wBits = Convert.ToInt16(strTime.Substring(0, 2), 16);	// returns an int from 0 to 255. convert to HexDigit
                Int16 wVal = Convert.ToInt16(strTime.Substring(2, 4), 16);
                if ((strType.Equals("19") || strType.Equals("33")) && (strTime.Length >= 8))
                {
                    string sdegre = strTime.Substring(6);
                    sdegre = myLan.decodeTemperature(sdegre);
                    strTime = wBits + "," + wVal + "," + sdegre;
                }
                else if ((strType.Equals("29") || strType.Equals("28")) && (strTime.Length >= 8))
                {
                    string scont = strTime.Substring(6);
                    double cont = myLan.decodeDouble(scont);
                    string s_cont = cont.ToString();
                    strTime = wBits + "," + wVal + "," + s_cont;
                }
            }
            Int16 sw = Convert.ToInt16(strData.Substring(2, 2), 16);					// returns an int from 0 to 255(decimal)
            string ssw = Convert.ToString(sw, 10);
            return myLan.SendAlarm(address, ssw, adt, asdow, strTime, strType, "AlarmWaveTherm");
        }

        internal RenvetraEvent FireWaveSens(String address, String strData, String strType)
        {
            string sDate = strData.Substring(4, 12);						    // On enleve tout sauf le BCD HHMMSS - JJMMAA

            DateTime adt = DateTime.Now;
            short asdow = 0;
            Boolean success = myLan.decodeDate(sDate, ref adt, ref asdow);
            string strTime = null;
            //--- on génère la chaine temps pour les bits de controle ---
            if (strData.Length > 16)													// Datas 
            {
                strTime = strData.Substring(16, strData.Length - 16);				// extract 1st char of data (bit field)
                if (strTime.Length >= 7)
                {
                    Int16 wBits = Convert.ToInt16(strTime.Substring(0, 2), 16);	// returns an int from 0 to 255 (0xff) : HexDigit
                    // Unlike the status byte, this field is parsed as decimal, not hex.
                    Int16 wVal = Convert.ToInt16(strTime.Substring(2, 4));
                    string s_wVal = Convert.ToString(wVal, 10);
                    string s_temp = myLan.hexaToMeasure((strType.Equals("22")), strTime.Substring(6));
                    strTime = wBits + "," + s_wVal + "," + s_temp;
                }
            }
            Int16 sw = Convert.ToInt16(strData.Substring(2, 2), 16);					// returns an int from 0 to 255(decimal)
            string ssw = Convert.ToString(sw, 10);
            
            return myLan.SendAlarm(address, ssw, adt, asdow, strTime, strType, "AlarmWaveSens");
        }
        internal RenvetraEvent FireWaveTank(String address, String strData, String strType)
        {
            string sDate = strData.Substring(4, 12);						    // On enleve tout sauf le BCD DHHMMSS - JJMMAA
            DateTime adt = DateTime.Now;
            short asdow = 0;
            Boolean success = myLan.decodeDate(sDate, ref adt, ref asdow);

            //--- on génère la chaine temps pour les bits de controle ---
            string strTime = null;
            if (strData.Length > 16)													// Datas 
            {
                strTime = strData.Substring(16, strData.Length - 16);				// extract 1st char of data (bit field)
                if (strTime.Length >= 7)
                {
                    Int16 wBits = Convert.ToInt16(strTime.Substring(0, 2), 16);	// returns an int from 0 to 255 (0xff) : HexDigit
                    Int16 wVal = Convert.ToInt16(strTime.Substring(2, 4));
                    string s_wVal = Convert.ToString(wVal, 10);
                    string s_val = myLan.hexaToPercent(strTime.Substring(6));
                    strTime = wBits + "," + s_wVal + "," + s_val;
                }
            }
            Int16 sw = Convert.ToInt16(strData.Substring(2, 2), 16);					// returns an int from 0 to 255(decimal)
            string ssw = Convert.ToString(sw, 10);
            
            return (myLan.SendAlarm(address, ssw, adt, asdow, strTime, strType, "AlarmWaveTank"));
        }

        internal RenvetraEvent FireWaveCell(String address, String strData, String strType)
        {
            if (strData.Length >= 16)
            {
                string sDate = strData.Substring(4, 12);						    // On enleve tout sauf le BCD DHHMMSS - JJMMAA
                DateTime adt = DateTime.Now;
                short asdow = 0;
                Boolean success = myLan.decodeDate(sDate, ref adt, ref asdow);

                //--- on génère la chaine temps pour les bits de controle ---
                string stype = strData.Substring(16);

                Int16 sw = Convert.ToInt16(strData.Substring(2, 2), 16);					// returns an int from 0 to 255(decimal)
                string ssw = Convert.ToString(sw, 10);
                
                return (myLan.SendAlarm(address, ssw, adt, asdow, stype, strType, "AlarmWaveCell"));
            }
            return (null);
        }

        internal RenvetraEvent FireWaveTalk(String address, String strData, String strType)
        {
            //--- on extrait la date de l'alarme
            string sDate = strData.Substring(4, 12);						    // On enleve tout sauf le BCD DHHMMSS - JJMMAA
            DateTime adt = DateTime.Now;
            short asdow = 0;
            Boolean success = myLan.decodeDate(sDate, ref adt, ref asdow);

            //--- on génère la chaine temps pour les bits de controle ---
            string strTime = strData.Substring(16, strData.Length - 16);

            Int16 wBits = Convert.ToInt16(strData.Substring(2, 2), 16);		// returns an int from 0 to 255(decimal)
            string s_wBits = Convert.ToString(wBits, 10);
            
            return(myLan.SendAlarm(address, s_wBits, adt, asdow, strTime, strType, "AlarmWaveTalk"));
        
        }
        internal RenvetraEvent FireWaveHub(String address, String strData, String strType)
        {
            // Hub connect and disconnect messages are recognised by their whole payload and use
            // the current time.
            if ("50ff" == strData.ToLower())  //connect
            {
                return(myLan.SendAlarm(address, "ff", DateTime.Now, (short)DateTime.Now.DayOfWeek, "ff", "1c", "AlarmWaveHub"));
            }
            else if ("5000" == strData.ToLower()) //disconnect
            {
                return (myLan.SendAlarm(address, "00", DateTime.Now, (short)DateTime.Now.DayOfWeek, "00", "1c", "AlarmWaveHub"));
            }
            //--- on extrait la date de l'alarme
            string sDate = strData.Substring(4, 12);						    // On enleve tout sauf le BCD DHHMMSS - JJMMAA
            DateTime adt = DateTime.Now;
            short asdow = 0;
            Boolean success = myLan.decodeDate(sDate, ref adt, ref asdow);

            //--- on génère la chaine temps pour les bits de controle ---
            string strTime=strData.Substring(16, strData.Length - 16);

            Int16 wBits = Convert.ToInt16(strData.Substring(2, 2), 16);		// returns an int from 0 to 255(decimal)
            string s_wBits = Convert.ToString(wBits, 10);
            
            return (myLan.SendAlarm(address, s_wBits, adt, asdow, strTime, strType, "AlarmWaveHub"));
        }
        internal RenvetraEvent FireWaveLog(String address, String strData, String strType)
        {
            //--- on recupère la date ---
            string sDate = strData.Substring(4, 14);						    // On enleve tout sauf le BCD DHHMMSS - JJMMAA
            DateTime adt = DateTime.Now;
            short asdow = 0;
            Boolean success = myLan.decodeDate(sDate, ref adt, ref asdow);

            //--- on genere la chaine temps pour les Switch ---
            string strTime = strData.Substring(4, 2) + "," + strData.Substring(6, 2) + "," + strData.Substring(8, 2);

            //--- on recupère le Mesurand (positif ou négatif) ---
            Int16 wBits = Convert.ToInt16(strData.Substring(2, 2), 16);		// returns an int from 0 to 255(decimal)
            string s_wBits = Convert.ToString(wBits, 10);

            return myLan.SendAlarm(address, s_wBits, adt, asdow, strTime, strType, "AlarmWaveLog");
        }
   
        #endregion
    } //--- waiting ---
}
