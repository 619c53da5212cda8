/*
 * Supplies test-script models without a real script source. GetModelType deserializes a file read
 * through the platform service, while VSIParseJson and SuperNovaParseJson ignore their path and
 * build fixed models in memory. Both builders share FillDtc, which puts one read and one clear
 * error-code entry into any Testdata. The VSI model also gets four hard-coded test scripts, each
 * with a different TypeofAction. Each built model carries a single en-US language entry mapping
 * MODNUM to Model Number. Codes and byte payloads are all stored as strings, with payloads written
 * as comma-separated values.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using System.Collections.Generic;
using System.Linq;

namespace ServiceApp.Core.Controller
{
    /// <summary>
    /// As an IScriptParser it can be used wherever script parsing is resolved through that
    /// interface.
    /// </summary>
    public class MockTestScriptParser : IScriptParser
    {
        /// <summary>
        /// Reads the JSON named by AppState.AppIdent.JsonFileName with the "TS" argument and
        /// deserializes it. A null or empty read returns a new, empty TestScriptsModel instead of
        /// null.
        /// </summary>
        public TestScriptsModel GetModelType(string path)
        {
            TestScriptsModel testScriptsModel = new TestScriptsModel();
            string model = AppFactory.Resolve<IPlatformService>().ReadFile(path, AppState.AppIdent.JsonFileName, "TS");
            if (!string.IsNullOrEmpty(model))
            {
                // Malformed JSON makes JsonConvert throw, and nothing in this method catches it.
                testScriptsModel = JsonConvert.DeserializeObject<TestScriptsModel>(model);
                return testScriptsModel;
            }
            return testScriptsModel;
        }

        public VSITestScripts VSIParseJson(string path)
        {
            // The path argument is never read, so every call builds the same model.
            VSITestScripts model = new VSITestScripts();
            model.Model = "VSI";
            VSITestdata testData = new VSITestdata();
            // After these two fills, TestData.DTC holds two entries and TestData.TestScripts holds
            // four.
            FillDtc(testData);
            FillTestScripts(testData);
            model.TestData = testData;            
            // The only language entry uses key MODNUM, the same string that the first and fourth
            // VSI scripts use as their TestName.
            model.LanguageData = new Languagedata[1] { new Languagedata() { Language = "en-US", Data = new Datum[1] { new Datum() { Key = "MODNUM", Value = "Model Number" } } } };
            return model;
        }
        /// <summary>
        /// Like VSIParseJson it ignores path, but it fills only the DTC entries, so no test scripts
        /// are added to the SuperNova data.
        /// </summary>
        public SuperNovaTestScripts SuperNovaParseJson(string path)
        {
            SuperNovaTestScripts model = new SuperNovaTestScripts();
            model.Model = "SuperNova";
            SuperNovaTestdata testData = new SuperNovaTestdata();
            FillDtc(testData);            
            model.TestData = testData;
            model.LanguageData = new Languagedata[1] { new Languagedata() { Language = "en-US", Data = new Datum[1] { new Datum() { Key = "MODNUM", Value = "Model Number" } } } };
            return model;
        }
        /// <summary>
        /// The parameter is the Testdata base type, so both VSI and SuperNova data can share it.
        /// Index 0 holds the read entry and index 1 the clear entry.
        /// </summary>
        private void FillDtc(Testdata tData)
        {
            List<DTC> dTCs = new List<DTC>();
            dTCs.Add(GetReadDtc());
            dTCs.Add(GetClearDtc());
            tData.DTC = dTCs.ToArray();
        }
        private DTC GetReadDtc()
        {
            // The read entry is an FBK request to node 3, API 33, opcode 0 with no payload. Its
            // reply is shown as a HEX value named Error Codes, taken from byte position 1 for 2
            // bytes.
            DTC dtc = new DTC() { DtcDetails = new DtcDetails() { TestName = "Read Error Codes", Feature = "READ DTC" }, CommandorFBKorMonitor = "FBK", Request = new Request() { Node = "3", API = "33", OPCode = "0", Bytes = "" }, Response = new VSIResponse() { Feedbackvaluetype = "HEX", Valuename = "Error Codes", Unit = "", BytePosition = "1", ByteLength="2"} };
            return dtc;
        }
        private DTC GetClearDtc()
        {
            // The clear entry uses the same node and API with opcode 1 and is marked CMD, and all
            // of its response fields are empty. FBK, CMD and MONITOR are the request types that
            // DiagSequenceController.SendReqAndGetRespAsync switches on, and for CMD that method
            // sends without a response object.
            DTC dtc = new DTC() { DtcDetails = new DtcDetails() { TestName = "Clear Error Codes", Feature = "CLEAR DTC" }, CommandorFBKorMonitor = "CMD", Request = new Request() { Node = "3", API = "33", OPCode = "1", Bytes = "" }, Response = new VSIResponse() { Feedbackvaluetype = "", Valuename = "", Unit = "", BytePosition = "", ByteLength = "" } };
            return dtc;
        }
        private void FillTestScripts(VSITestdata testData)
        {
            // The add order sets the array order: model-number check, touch key, oven light, then
            // touch-screen monitor. Every script is created with Step = 1 and IndigoDelivery "X".
            List<VSITestscript> testscripts = new List<VSITestscript>();
            testscripts.Add(GetAutomaticAutomatic());
            testscripts.Add(GetManualAutomatic());
            testscripts.Add(GetAutomaticManual());
            testscripts.Add(GetAutomaticMonitorAutomaticTouch());
            testData.TestScripts = testscripts.ToArray();
        }
        private VSITestscript GetAutomaticAutomatic()
        {
            // In the model-number check, the request goes to API 13 opcode 3 and the reply is
            // expected on API 13 opcode 23, read as ASCII. Its acceptance criteria and byte
            // position are left empty.
            VSITestscript vSITestscript = new VSITestscript() { IndigoDelivery = "X", Step = 1 };
            Testdetails testdetails = new Testdetails();
            testdetails.TestName = "MODNUM";
            testdetails.DecriptionofTest = "Check Model Number from Appliance";
            testdetails.Testcategory = "System";
            testdetails.TypeofAction = "Automatic-Automatic";
            testdetails.TestTimeseconds = "";
            vSITestscript.TestDetails = testdetails;
            Servicetechaction servicetechaction = new Servicetechaction();
            servicetechaction.UserInstruction = "";
            servicetechaction.ProductAction = "";
            vSITestscript.ServiceTechAction = servicetechaction;
            TestDisplay testDisplay = new TestDisplay();
            testDisplay.TestFailDisplay = "Model Number mismatch, No diagnostic can be performed. Check Model Number on the product Model & Serial Tag to confirm.";
            testDisplay.TestPassDisplay = "PASS";
            vSITestscript.TestDisplay = testDisplay;
            VSIAcceptancecriteria vSIAcceptancecriteria = new VSIAcceptancecriteria();
            vSIAcceptancecriteria.CheckType = "";
            vSIAcceptancecriteria.AcceptableValues = "";
            vSIAcceptancecriteria.LowerAcceptanceTolerance = "";
            vSIAcceptancecriteria.UpperAcceptanceTolerance = "";
            vSITestscript.AcceptanceCriteria = vSIAcceptancecriteria;
            Request request = new Request();
            request.Node = "";
            request.API = "13";
            request.OPCode = "3";
            request.Bytes = "";
            vSITestscript.Request = request;
            VSIResponse response = new VSIResponse();
            response.Node = "";
            response.API = "13";
            response.OPCode = "23";
            response.Bytes = "";
            response.Feedbackvaluetype = "ASCII";
            response.Valuename = "Model Number";
            response.Unit = "";
            response.BytePosition = "";
            response.ByteLength = "";
            vSITestscript.Response = response;
            vSITestscript.CommandorFBKorMonitor = "FBK";
            return vSITestscript;
        }
        private VSITestscript GetManualAutomatic()
        {
            // This Manual-Automatic touch-key test gives the technician 5 seconds (TestTimeseconds
            // "5") to press the Power ON key. Its request carries the payload 00,00,00,00,64.
            VSITestscript vSITestscript = new VSITestscript() { IndigoDelivery = "X", Step = 1 };
            Testdetails testdetails = new Testdetails();
            testdetails.TestName = "Touch Key";
            testdetails.DecriptionofTest = "Touch Key - Power On Key";
            testdetails.Testcategory = "HMI";
            testdetails.TypeofAction = "Manual-Automatic";
            testdetails.TestTimeseconds = "5";
            vSITestscript.TestDetails = testdetails;
            Servicetechaction servicetechaction = new Servicetechaction();
            servicetechaction.UserInstruction = "Press Power ON Key";
            servicetechaction.ProductAction = "Press Power ON Key";
            vSITestscript.ServiceTechAction = servicetechaction;
            TestDisplay testDisplay = new TestDisplay();
            testDisplay.TestPassDisplay = "PASS";
            testDisplay.TestFailDisplay = "Button Test Fail Fault Tree";
            vSITestscript.TestDisplay = testDisplay;
            VSIAcceptancecriteria vSIAcceptancecriteria = new VSIAcceptancecriteria();
            vSIAcceptancecriteria.CheckType = "VALUE";
            vSIAcceptancecriteria.AcceptableValues = "";
            vSIAcceptancecriteria.LowerAcceptanceTolerance = "";
            vSIAcceptancecriteria.UpperAcceptanceTolerance = "";
            vSITestscript.AcceptanceCriteria = vSIAcceptancecriteria;
            Request request = new Request();
            request.Node = "";
            request.API = "11";
            request.OPCode = "1";
            request.Bytes = "00,00,00,00,64";
            vSITestscript.Request = request;
            VSIResponse response = new VSIResponse();
            response.Node = "";
            response.API = "11";
            response.OPCode = "3";
            response.Bytes = "00,00";
            response.Feedbackvaluetype = "HEX";
            response.Valuename = "Power On Key";
            response.Unit = "";
            // The checked value is one HEX byte at position 3, named Power On Key.
            response.BytePosition = "3";
            response.ByteLength = "1";
            vSITestscript.Response = response;
            vSITestscript.CommandorFBKorMonitor = "FBK";
            return vSITestscript;
        }
        private VSITestscript GetAutomaticManual()
        {
            // This Automatic-Manual oven-light test sends a CMD to API 33 opcode 7 with payload
            // 28,01. The user instruction says the light should turn on, and the response stays
            // empty because nothing is read back.
            VSITestscript vSITestscript = new VSITestscript() { IndigoDelivery = "X", Step = 1 };
            Testdetails testdetails = new Testdetails();
            testdetails.TestName = "Oven Light Test";
            testdetails.DecriptionofTest = "Turn on Oven Light";
            testdetails.Testcategory = "ACU/Oven Light";
            testdetails.TypeofAction = "Automatic-Manual";
            testdetails.TestTimeseconds = "5";
            vSITestscript.TestDetails = testdetails;
            Servicetechaction servicetechaction = new Servicetechaction();
            servicetechaction.UserInstruction = "During this test oven light should turn on";
            servicetechaction.ProductAction = "Press Power ON Key";
            vSITestscript.ServiceTechAction = servicetechaction;
            TestDisplay testDisplay = new TestDisplay();
            testDisplay.TestPassDisplay = "PASS";
            // The fail text embeds \n line breaks between its check steps.
            testDisplay.TestFailDisplay = "- Check for the connection to the oevn light at the back.\n- Check for input voltage to the Oven Light.\n- Check for the resistance of the oven light.\n\nIf seen problem with the above areas, replace the oven light.Otherwise, check for oven light relay and follow the relay check steps to confirm whether the relay is working. If not, replace the ACU.";
            vSITestscript.TestDisplay = testDisplay;
            VSIAcceptancecriteria vSIAcceptancecriteria = new VSIAcceptancecriteria();
            vSIAcceptancecriteria.CheckType = "";
            vSIAcceptancecriteria.AcceptableValues = "";
            vSIAcceptancecriteria.LowerAcceptanceTolerance = "";
            vSIAcceptancecriteria.UpperAcceptanceTolerance = "";
            vSITestscript.AcceptanceCriteria = vSIAcceptancecriteria;
            Request request = new Request();
            request.Node = "";
            request.API = "33";
            request.OPCode = "7";
            request.Bytes = "28,01";
            vSITestscript.Request = request;
            // Model.VSIResponse resolves to the same imported VSIResponse type used in the other
            // scripts.
            VSIResponse response = new Model.VSIResponse();
            response.Node = "";
            response.API = "";
            response.OPCode = "";
            response.Bytes = "";
            response.Feedbackvaluetype = "";
            response.Valuename = "";
            response.Unit = "";
            response.BytePosition = "";
            response.ByteLength = "";
            vSITestscript.Response = response;
            vSITestscript.CommandorFBKorMonitor = "CMD";
            return vSITestscript;
        }
        private VSITestscript GetAutomaticMonitorAutomaticTouch()
        {
            // The touch-screen script sends node 3, API 5, opcode 13 with byte 16, then monitors
            // replies on API 9E opcode 02 for a test time of 30 seconds.
            VSITestscript vSITestscript = new VSITestscript() { IndigoDelivery = "X", Step = 1 };
            Testdetails testdetails = new Testdetails();
            // TestName reuses MODNUM, and the description and category hold upper-case keys
            // instead of the plain sentences the other scripts use.
            testdetails.TestName = "MODNUM";
            testdetails.DecriptionofTest = "TEST_NAME_ENTER_TOUCH_SCREEN_TEST";
            testdetails.Testcategory = "CATEGORY_HMI";
            testdetails.TypeofAction = "Automatic-MonitorAutomatic-Touch";
            testdetails.TestTimeseconds = "30";
            vSITestscript.TestDetails = testdetails;
            Servicetechaction servicetechaction = new Servicetechaction();
            servicetechaction.UserInstruction = "";
            servicetechaction.ProductAction = "";
            vSITestscript.ServiceTechAction = servicetechaction;
            TestDisplay testDisplay = new TestDisplay();
            testDisplay.TestFailDisplay = "Model Number mismatch, No diagnostic can be performed. Check Model Number on the product Model & Serial Tag to confirm.";
            testDisplay.TestPassDisplay = "PASS";
            vSITestscript.TestDisplay = testDisplay;
            VSIAcceptancecriteria vSIAcceptancecriteria = new VSIAcceptancecriteria();
            vSIAcceptancecriteria.CheckType = "";
            vSIAcceptancecriteria.AcceptableValues = "";
            vSIAcceptancecriteria.LowerAcceptanceTolerance = "";
            vSIAcceptancecriteria.UpperAcceptanceTolerance = "";
            vSITestscript.AcceptanceCriteria = vSIAcceptancecriteria;
            Request request = new Request();
            // Only this script sets Node on both its request and its response, while the other
            // three scripts leave it empty.
            request.Node = "3";
            request.API = "5";
            request.OPCode = "13";
            request.Bytes = "16";
            vSITestscript.Request = request;
            VSIResponse response = new VSIResponse();
            response.Node = "3";
            response.API = "9E";
            response.OPCode = "02";
            response.Bytes = "";
            response.Feedbackvaluetype = "HEX";
            response.Valuename = "Touch Coordinate";
            response.Unit = "";
            // The reply carries two values: the first at byte position 2 and the second at
            // position 4, each 2 bytes long, with DeltaX and DeltaY both 2. Only this script sets
            // these second-position and delta fields.
            response.BytePosition = "2";
            response.ByteLength = "2";
            response.BytePosition2 = "4";
            response.ByteLength2 = "2";
            response.DeltaX = "2";
            response.DeltaY = "2";
            vSITestscript.Response = response;
            // MONITOR is the request type that SendReqAndGetRespAsync maps to a bus read using
            // only the response object.
            vSITestscript.CommandorFBKorMonitor = "MONITOR";
            return vSITestscript;
        }


    }
}
