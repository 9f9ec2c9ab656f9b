// Client functions of the job and task pages (ProjectJob, TaskSchedule, TaskDependency, CloseTask, JobReassign, ProjectExpenses).
function byId(x) { return typeof x == 'string' ? document.getElementById(x) : x; }
// A server control by the end of its client id, whatever naming containers come before it.
function byEnd(s) { return document.getElementById(s) || document.querySelector('[id$="_' + s + '"]'); }
function showEl(e, on) { if (e) e.style.display = on ? '' : 'none'; }
function setVal(e, v) { if (e) e.value = v; }
function numOf(e) { var v = e ? parseFloat(e.value) : NaN; return isNaN(v) ? 0 : v; }

// ProjectJob: the cost panel shows only through the Costs button.
function HideCostPanel() { showEl(byEnd('pnlCost'), false); }

// ProjectJob: type "2" is an expense counted in units (txtQty), any other type is time (qHours).
function TypeDropdown(id) {
    var t = byId(id);
    if (!t) return;
    showEl(byId('rowQty'), t.value == '2');
    showEl(byId('rowHours'), t.value != '2');
    calculateTotal(byEnd('txtQty'), byEnd('txtCost'));
}

// ProjectJob: quantity (or the hours and minutes as hours) times the cost, as btnCostAdd_Click stores it.
function calculateTotal(qty, cost) {
    var t = byEnd('ddlType'), n;
    if (t && t.value != '2') n = numOf(byEnd('qHours_txtHours')) + numOf(byEnd('qHours_txtMins')) / 60;
    else n = numOf(byId(qty) || byEnd('txtQty'));
    setVal(byEnd('txtTotal'), (n * numOf(byId(cost) || byEnd('txtCost'))).toFixed(2));
}

// TaskSchedule: equipment or a contact may go with the user; the other one's choice is cleared.
function ResourcePanel() {
    var r = byEnd('ddlResource'), kinds = ['Equipment', 'Contact'];
    if (!r) return;
    for (var i = 0; i < kinds.length; i++) {
        var on = r.value == kinds[i].toLowerCase();
        showEl(byEnd('pnl' + kinds[i] + 'Select'), on);
        if (!on) { setVal(byEnd('txt' + kinds[i]), ''); setVal(byEnd('txt' + kinds[i] + '1'), ''); }
    }
}

// CRM's single-record lookup for the entity whose type code is in the hidden field codeId; the
// chosen record's id and name go into idId and nameId, and flagId marks the change.
function openLookup(codeId, idId, nameId, flagId) {
    var url = '/' + byEnd('txtOrgname').value + '/_controls/lookup/lookupsingle.aspx?class=null&objecttypes=' + byEnd(codeId).value + '&browse=0';
    if (!window.showModalDialog) { window.open(url); return false; }
    var r = window.showModalDialog(url, null, 'dialogWidth:600px;dialogHeight:600px;resizable:yes');
    if (r && r.items && r.items.length) {
        setVal(byEnd(idId), r.items[0].id); setVal(byEnd(nameId), r.items[0].name);
        if (flagId) setVal(byEnd(flagId), '1');
    }
    return false;
}

// TaskDependency: one caller passes (type, task, date), the other (task, type, date); date is the
// client id of the row's renretroDateTime.
function depRow(a, b, c) {
    var x = byId(a), y = byId(b);
    if (a.indexOf('ddlTask') >= 0) { var s = x; x = y; y = s; }
    return { type: x, task: y, date: c };
}

// Types 5 (start on a specific date) and 7 (start from the project start) have no predecessor;
// only type 5 shows its date.
function GridTypeDropdown(a, b, c) {
    var r = depRow(a, b, c), parts = ['_txtDate', '_imgDate', '_txtTime'];
    if (!r.type) return;
    var v = r.type.value;
    if (r.task && (v == '5' || v == '7')) r.task.value = '';
    for (var i = 0; i < parts.length; i++) {
        var e = byId(r.date + parts[i]);
        if (e) e.style.visibility = v == '5' ? '' : 'hidden';
    }
}

// Choosing a predecessor turns an empty or dated type into finish to start (1).
function GridTaskDropdown(a, b, c) {
    var r = depRow(a, b, c);
    if (!r.task || !r.type) return;
    if (r.task.value != '' && (r.type.value == '' || r.type.value == '5' || r.type.value == '7')) r.type.value = '1';
    GridTypeDropdown(a, b, c);
}

// The lag is a whole number of days (negative for a lead); anything else goes back to 0.
function ValidateLag(t) {
    if (/^\s*-?\d+\s*$/.test(t.value)) return true;
    if (t.value != '') alert('Enter the lag as a whole number of days.');
    t.value = '0';
    return false;
}

// ProjectExpenses: opens CRM's note form.
function popUp(url) { window.open(url, '_blank', 'width=800,height=600,resizable=yes,scrollbars=yes'); }

