// BikeGuard pages: the users table (Accounts/Users) and the password strength hint
(function () {
    var txt = window.txt || {}, dt = txt.dataTable || {};

    function post(url, data, done) {
        var xhr = new XMLHttpRequest();
        xhr.open('POST', url);
        xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        xhr.onload = function () { done(JSON.parse(xhr.responseText)); };
        xhr.send(Object.keys(data).map(function (k) {
            return encodeURIComponent(k) + '=' + encodeURIComponent(data[k]);
        }).join('&'));
    }

    function addCell(row, text) {
        var td = row.insertCell();
        td.textContent = text;
        return td;
    }

    var table = document.getElementById('users');
    if (table) {
        var query = { Start: 0, Length: 10, Order: 'Fullname', OrderDir: 'asc', SpeedFiltr: '' }, total = 0;
        var load = function () {
            post(table.getAttribute('data-url'), query, function (res) {
                if (res.error) {
                    alert((txt.error || '') + ': ' + res.msg);
                    return;
                }
                var body = table.tBodies[0];
                body.innerHTML = '';
                total = res.recordsTotal;
                res.data.forEach(function (u) {
                    var row = body.insertRow();
                    var link = document.createElement('a');
                    link.href = table.getAttribute('data-edit') + '/' + u.ID;
                    link.textContent = u.Fullname;
                    addCell(row, '').appendChild(link);
                    addCell(row, u.UserName);
                    addCell(row, u.Email || '');
                    addCell(row, u.Active ? '\u2713' : '');
                    addCell(row, u.IsAdmin ? '\u2713' : '');
                });
                document.getElementById('users-info').textContent = total === 0 ? (dt.sZeroRecords || '') :
                    (dt.sInfo || '').replace('_START_', query.Start + 1).replace('_END_', query.Start + res.data.length).replace('_TOTAL_', total);
            });
        };
        Array.prototype.forEach.call(table.querySelectorAll('th[data-order]'), function (th) {
            th.style.cursor = 'pointer';
            th.onclick = function () {
                var order = th.getAttribute('data-order');
                query.OrderDir = query.Order === order && query.OrderDir === 'asc' ? 'desc' : 'asc';
                query.Order = order;
                load();
            };
        });
        document.getElementById('users-filter').oninput = function () {
            query.SpeedFiltr = this.value;
            query.Start = 0;
            load();
        };
        document.getElementById('users-prev').onclick = function () {
            query.Start = Math.max(0, query.Start - query.Length);
            load();
        };
        document.getElementById('users-next').onclick = function () {
            if (query.Start + query.Length < total) {
                query.Start += query.Length;
                load();
            }
        };
        load();
    }

    Array.prototype.forEach.call(document.querySelectorAll('input.password-strength'), function (input) {
        var hint = input.parentNode.querySelector('.password-hint');
        input.oninput = function () {
            post(window.configJS.url.replace(/Home\/Index$/, '') + 'Accounts/CheckPasswordStrenght', { pw: input.value }, function (res) {
                hint.textContent = res.error ? res.msg : res.txt;
                hint.style.color = res.isOk ? 'green' : 'red';
            });
        };
    });
})();
