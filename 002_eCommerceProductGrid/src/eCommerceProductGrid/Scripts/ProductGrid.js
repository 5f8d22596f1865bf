// Client script of the product grid: the summaries' more/less toggle and the comparison ticks.
var togglePartners = {};

function registerToggle(collapsedId, expandedId) {
    togglePartners[collapsedId] = expandedId;
    togglePartners[expandedId] = collapsedId;
}

// Shows the div with that ID and hides its partner.
function toggleDisplay(id) {
    document.getElementById(id).style.display = '';
    document.getElementById(togglePartners[id]).style.display = 'none';
    return false;
}

// The ticked product IDs live in a hidden field that posts back with the page.
function checkedItems() {
    var value = document.getElementById('compareItems').value;
    return value ? value.split(',') : [];
}

function compareCheckedItems(box, id) {
    var items = checkedItems().filter(function (item) { return item != id; });
    if (box.checked)
        items.push(id);
    document.getElementById('compareItems').value = items.join(',');
}

// Each box's value is its product ID (the page's own id attribute wins over the ID one).
function getCheckedBoxes() {
    var items = checkedItems();
    var inputs = document.getElementsByTagName('input');
    for (var i = 0; i < inputs.length; i++) {
        if (inputs[i].type == 'checkbox')
            inputs[i].checked = items.indexOf(inputs[i].value) >= 0;
    }
}

function compareButtonClicked() {
    var items = checkedItems();
    if (items.length < 2) {
        document.getElementById('ComparisonError').className = 'error';
        return;
    }
    window.location.href = 'ComparePage.aspx?ID=' + items.join('&ID=');
}
