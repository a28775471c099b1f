// SCORM 1.2 API for a launched lesson, which finds it as window.API of its parent or opener.
// The launch page sets scormSession and scormDataPath first. Each call is answered from the
// values kept in memory and posted to the data path as session=...&action=<call>:::<result>&sequence=n.
(function () {
    var values = {};
    var lastError = "0";
    var sequence = 0;

    function record(call, result) {
        sequence++;
        var request = new XMLHttpRequest();
        request.open("POST", scormDataPath, true);
        request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        request.send("session=" + encodeURIComponent(scormSession) + "&action=" + encodeURIComponent(call + ":::" + result) + "&sequence=" + sequence);
        return result;
    }

    function quote(value) {
        return "\"" + value + "\"";
    }

    window.API = {
        LMSInitialize: function (param) { lastError = "0"; return record("LMSInitialize()", "true"); },
        LMSFinish: function (param) { lastError = "0"; return record("LMSFinish()", "true"); },
        LMSCommit: function (param) { lastError = "0"; return record("LMSCommit()", "true"); },
        LMSGetValue: function (name) {
            lastError = "0";
            var value = values.hasOwnProperty(name) ? values[name] : "";
            return record("LMSGetValue(" + quote(name) + ")", value);
        },
        LMSSetValue: function (name, value) {
            lastError = "0";
            values[name] = String(value);
            return record("LMSSetValue(" + quote(name) + "," + quote(value) + ")", "true");
        },
        LMSGetLastError: function () { return record("LMSGetLastError()", lastError); },
        LMSGetErrorString: function (code) { return record("LMSGetErrorString(" + quote(code) + ")", code == "0" ? "No error" : "Error " + code); },
        LMSGetDiagnostic: function (code) { return record("LMSGetDiagnostic(" + quote(code) + ")", "Diagnostic " + code); }
    };
})();
